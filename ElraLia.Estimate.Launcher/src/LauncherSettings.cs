/*
 * Builds, once per process, the fourteen launcher button descriptions from the application
 * settings and exposes them through one shared instance. The private constructor calls
 * CreateButton for ids 1 to 14. Each call reads that id's text, type, tab stop, target, arguments,
 * url and function settings, then turns the raw strings into a LauncherSpec. Button text is chosen
 * by the current input language, with an English fallback, and relative targets are resolved
 * against the executable's folder. Values that are blank or fail to parse are left at their
 * defaults rather than raising errors.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ElraLia.Estimate.Launcher
{
    internal class LauncherSettings
    {
        /// <summary>
        /// Created once when the type is initialized, so the settings and the input language are
        /// read then; later changes to either are not reflected in these specs.
        /// </summary>
        private static readonly LauncherSettings sInstance = new LauncherSettings();

        public static LauncherSettings Instance { get { return sInstance; } }

        /// <summary>
        /// One field per button position, each assigned exactly once in the constructor; the number
        /// in the name matches the spec's Id.
        /// </summary>
        public readonly LauncherSpec Button1;
        public readonly LauncherSpec Button2;
        public readonly LauncherSpec Button3;
        public readonly LauncherSpec Button4;
        public readonly LauncherSpec Button5;
        public readonly LauncherSpec Button6;
        public readonly LauncherSpec Button7;
        public readonly LauncherSpec Button8;
        public readonly LauncherSpec Button9;
        public readonly LauncherSpec Button10;
        public readonly LauncherSpec Button11;
        public readonly LauncherSpec Button12;
        public readonly LauncherSpec Button13;
        public readonly LauncherSpec Button14;

        /// <summary>
        /// Each id selects its own case in CreateButton's switch. An id outside 1 to 14 would match
        /// no case and produce a spec with only Id set.
        /// </summary>
        private LauncherSettings ()
        {
            // Setup button specifications
            
            Button1 = CreateButton( 1);
            Button2 = CreateButton( 2);
            Button3 = CreateButton( 3);
            Button4 = CreateButton( 4);
            Button5 = CreateButton( 5);
            Button6 = CreateButton( 6);
            Button7 = CreateButton( 7);
            Button8 = CreateButton( 8);
            Button9 = CreateButton( 9);
            Button10 = CreateButton(10);
            Button11 = CreateButton(11);
            Button12 = CreateButton(12);
            Button13 = CreateButton(13);
            Button14 = CreateButton(14);
        }
 
        /// <summary>
        /// Button factory
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private LauncherSpec CreateButton(int id)
        {
            // The raw values start empty or false, so any setting left unread keeps a harmless
            // default; only non-blank strings are interpreted further below.
            var buttonType = String.Empty;
            var tabStop = false;
            var text = String.Empty;
            var target = String.Empty;
            var targetArgs = String.Empty;
            var url = String.Empty; 
            var function = String.Empty;

            var settings = Properties.Settings.Default;
            // The culture tag loses its hyphens so it can form part of a property name. With an
            // en-US input language the tag becomes enUS, and for button 3 the lookup below asks
            // for Button3Text_enUS. This is the active keyboard layout's culture, not the UI
            // culture.
            var culture = InputLanguage.CurrentInputLanguage.Culture.IetfLanguageTag.Replace("-","");

            // Every case repeats the same pattern with that id's own strongly typed properties;
            // only the text uses reflection, because its property name depends on the culture.
            switch (id)
            {
                case 1:
                    // If no culture-specific property exists, GetProperty yields null; if its
                    // value is not a string, the as cast yields null. In both cases the English
                    // text is used, then an empty string. For example, with a fr-FR input language
                    // and no Button1Text_frFR setting, Button1Text_enUS is used.
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button1Text_enUS ?? string.Empty;
                    buttonType = settings?.Button1Type ?? string.Empty; tabStop = settings?.Button1TabStop ?? false; target = settings?.Button1Target ?? string.Empty; targetArgs = settings?.Button1TargetArgs ?? string.Empty; url = settings?.Button1Url ?? string.Empty; function = settings?.Button1Function ?? string.Empty;
                    break;
                case 2:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button2Text_enUS ?? string.Empty;
                    buttonType = settings?.Button2Type ?? string.Empty; tabStop = settings?.Button2TabStop ?? false; target = settings?.Button2Target ?? string.Empty; targetArgs = settings?.Button2TargetArgs ?? string.Empty; url = settings?.Button2Url ?? string.Empty; function = settings?.Button2Function ?? string.Empty;
                    break;
                case 3:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button3Text_enUS ?? string.Empty;
                    buttonType = settings?.Button3Type ?? string.Empty; tabStop = settings?.Button3TabStop ?? false; target = settings?.Button3Target ?? string.Empty; targetArgs = settings?.Button3TargetArgs ?? string.Empty; url = settings?.Button3Url ?? string.Empty; function = settings?.Button3Function ?? string.Empty;
                    break;
                case 4:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button4Text_enUS ?? string.Empty;
                    buttonType = settings?.Button4Type ?? string.Empty; tabStop = settings?.Button4TabStop ?? false; target = settings?.Button4Target ?? string.Empty; targetArgs = settings?.Button4TargetArgs ?? string.Empty; url = settings?.Button4Url ?? string.Empty; function = settings?.Button4Function ?? string.Empty;
                    break;
                case 5:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button5Text_enUS ?? string.Empty;
                    buttonType = settings?.Button5Type ?? string.Empty; tabStop = settings?.Button5TabStop ?? false; target = settings?.Button5Target ?? string.Empty; targetArgs = settings?.Button5TargetArgs ?? string.Empty; url = settings?.Button5Url ?? string.Empty; function = settings?.Button5Function ?? string.Empty;
                    break;
                case 6:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button6Text_enUS ?? string.Empty;
                    buttonType = settings?.Button6Type ?? string.Empty; tabStop = settings?.Button6TabStop ?? false; target = settings?.Button6Target ?? string.Empty; targetArgs = settings?.Button6TargetArgs ?? string.Empty; url = settings?.Button6Url ?? string.Empty; function = settings?.Button6Function ?? string.Empty;
                    break;
                case 7:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button7Text_enUS ?? string.Empty;
                    buttonType = settings?.Button7Type ?? string.Empty; tabStop = settings?.Button7TabStop ?? false; target = settings?.Button7Target ?? string.Empty; targetArgs = settings?.Button7TargetArgs ?? string.Empty; url = settings?.Button7Url ?? string.Empty; function = settings?.Button7Function ?? string.Empty;
                    break;
                case 8:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button8Text_enUS ?? string.Empty;
                    buttonType = settings?.Button8Type ?? string.Empty; tabStop = settings?.Button8TabStop ?? false; target = settings?.Button8Target ?? string.Empty; targetArgs = settings?.Button8TargetArgs ?? string.Empty; url = settings?.Button8Url ?? string.Empty; function = settings?.Button8Function ?? string.Empty;
                    break;
                case 9:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button9Text_enUS ?? string.Empty;
                    buttonType = settings?.Button9Type ?? string.Empty; tabStop = settings?.Button9TabStop ?? false; target = settings?.Button9Target ?? string.Empty; targetArgs = settings?.Button9TargetArgs ?? string.Empty; url = settings?.Button9Url ?? string.Empty; function = settings?.Button9Function ?? string.Empty;
                    break;
                case 10:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button10Text_enUS ?? string.Empty;
                    buttonType = settings?.Button10Type ?? string.Empty; tabStop = settings?.Button10TabStop ?? false; target = settings?.Button10Target ?? string.Empty; targetArgs = settings?.Button10TargetArgs ?? string.Empty; url = settings?.Button10Url ?? string.Empty; function = settings?.Button10Function ?? string.Empty;
                    break;
                case 11:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button11Text_enUS ?? string.Empty;
                    buttonType = settings?.Button11Type ?? string.Empty; tabStop = settings?.Button11TabStop ?? false; target = settings?.Button11Target ?? string.Empty; targetArgs = settings?.Button11TargetArgs ?? string.Empty; url = settings?.Button11Url ?? string.Empty; function = settings?.Button11Function ?? string.Empty;
                    break;
                case 12:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button12Text_enUS ?? string.Empty;
                    buttonType = settings?.Button12Type ?? string.Empty; tabStop = settings?.Button12TabStop ?? false; target = settings?.Button12Target ?? string.Empty; targetArgs = settings?.Button12TargetArgs ?? string.Empty; url = settings?.Button12Url ?? string.Empty; function = settings?.Button12Function ?? string.Empty;
                    break;
                case 13:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button13Text_enUS ?? string.Empty;
                    buttonType = settings?.Button13Type ?? string.Empty; tabStop = settings?.Button13TabStop ?? false; target = settings?.Button13Target ?? string.Empty; targetArgs = settings?.Button13TargetArgs ?? string.Empty; url = settings?.Button13Url ?? string.Empty; function = settings?.Button13Function ?? string.Empty;
                    break;
                case 14:
                    text = typeof(Properties.Settings).GetProperty($"Button{id}Text_{culture}")?.GetValue(settings) as string ?? settings?.Button14Text_enUS ?? string.Empty;
                    buttonType = settings?.Button14Type ?? string.Empty; tabStop = settings?.Button14TabStop ?? false; target = settings?.Button14Target ?? string.Empty; targetArgs = settings?.Button14TargetArgs ?? string.Empty; url = settings?.Button14Url ?? string.Empty; function = settings?.Button14Function ?? string.Empty;
                    break;
            }

            // Id, tab stop and text are copied as they are; the remaining fields are filled only
            // when their setting parses.
            var result = new LauncherSpec { Id = id, TabStop = tabStop, Text = text };

            // Parsing ignores case, so application and Application both match, and Enum.TryParse
            // also accepts numeric strings. On a blank or unparsable value, Type keeps the enum's
            // default value, which then decides how the target is handled below.
            if (!string.IsNullOrWhiteSpace(buttonType) && Enum.TryParse(buttonType, true, out LauncherButtonType lbt))
            {
                result.Type = lbt;
            }
            // Which field the target fills depends on the Type already parsed, so the type must be
            // set before this block.
            if (!string.IsNullOrWhiteSpace(target))
            {
                // Path.Combine places a relative target under the executable's folder; for
                // example, tools\setup.exe becomes that folder plus tools\setup.exe, and a rooted
                // target replaces the folder entirely. Any exception while building the path or
                // reading attributes is swallowed and leaves Target null.
                try
                {
                    // Create the path for the button target and get its type
                    FileSystemInfo path = new FileInfo(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), target));

                    // Types other than these four, such as Browser or Function, get no Target even
                    // when a target setting exists. Only InnoSetup and Application keep the
                    // arguments, which later carry the launch flags.
                    switch (result.Type)
                    {
                        case LauncherButtonType.InnoSetup:
                            result.Target = path;
                            result.TargetArgs = targetArgs;
                            break;
                        case LauncherButtonType.Application:
                            result.Target = path;
                            result.TargetArgs = targetArgs;
                            break;
                        case LauncherButtonType.Directory:
                            // The path is always built as a FileInfo. If its attributes mark a
                            // directory it is kept as is; otherwise the file's containing
                            // directory is used, so a Directory button given a file path targets
                            // the folder that holds it.
                            if ((path.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
                            {
                                result.Target = path;
                            }
                            else
                            {
                                result.Target = ((FileInfo)path).Directory;
                            }
                            break;
                        case LauncherButtonType.File:
                            result.Target = path;
                            break;
                    }
                }
                catch { }
            }
            // new Uri(string) throws for a relative or malformed string; the exception is
            // swallowed and Url stays null.
            if (!string.IsNullOrWhiteSpace(url))
            {
                try
                {
                    result.Url = new Uri(url);
                }
                catch { }
            }
            // Function is parsed like the type; on failure it keeps the enum's default value.
            if (!string.IsNullOrWhiteSpace(function) && Enum.TryParse(function, true, out LauncherFunctionType lft))
            {
                result.Function = lft;
            }
            // A spec is returned even when every optional field failed, so each button field is
            // non-null.
            return result;
        }
    }
}
