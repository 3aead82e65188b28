/*
 * Describes one import or export file format: a code, a display description, an engine type, a
 * file dialog filter and optional settings. Engines are created on demand by reflection from the
 * stored type. Two static registries, one for import formats and one for export formats, are
 * filled by the Add*Plugin methods and are shared by the whole process. The Get*Formats methods
 * return array copies of them. Sorting and ToString both use the description, so lists show and
 * order formats by that text.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.ImportExport
{
    [Serializable]
    public class ImportExportFormat : IComparable
    {
        #region Fields

        private string mCode;
        private string mDescription;
        /// <summary>
        /// The engine type must have a public parameterless constructor, because
        /// Activator.CreateInstance creates the engine from it.
        /// </summary>
        private Type mEngineType;
        private string mFileFilter;
        private string[] mSettings;

        /// <summary>
        /// These lists are created on the first add. No duplicate check is made, so registering the
        /// same code twice lists it twice.
        /// </summary>
        private static ArrayList mPluginImportFormats;
        private static ArrayList mPluginExportFormats;

        #endregion

        #region public methods

        public ImportExportFormat(string code, string description, Type engineType, string fileFilter)
            : this(code, description, engineType, fileFilter, null)
        {
        }

        public ImportExportFormat(string code, string description, Type engineType, string fileFilter, string[] settings)
        {
            mCode = code;
            mDescription = description;
            mEngineType = engineType;
            mFileFilter = fileFilter;
            mSettings = settings;
        }

        public override string ToString()
        {
            return Description;
        }

        #endregion

        #region Properties

        public string Code { get { return mCode; } }
        public string Description { get { return mDescription; } }
        public Type EngineType { get { return mEngineType; } }
        public string FileFilter { get { return mFileFilter; } }
        public string[] Settings { get { return mSettings; } }
        #endregion

        #region Methods

        /// <summary>
        /// Returns null when no engine type is set, or when the type does not derive from
        /// ImportEngine, because of the 'as' cast.
        /// </summary>
        public ImportEngine GetImportEngine()
        {
            ImportEngine engine = null;

            if (mEngineType != null)
            {
                engine = Activator.CreateInstance(mEngineType) as ImportEngine;
            }

            return engine;
        }

        /// <summary>
        /// Uses the same stored type as GetImportEngine. A format registered with an import engine
        /// type therefore yields null here.
        /// </summary>
        public ExportEngine GetExportEngine()
        {
            ExportEngine engine = null;

            if (mEngineType != null)
            {
                engine = Activator.CreateInstance(mEngineType) as ExportEngine;
            }

            return engine;
        }

        public static void AddImportPlugin(Type type, string code, string description, string fileFilter)
        {
            AddImportPlugin(new ImportExportFormat(code, description, type, fileFilter));
        }

        public static void AddImportPlugin(ImportExportFormat format)
        {
            if (mPluginImportFormats == null)
                mPluginImportFormats = new ArrayList();

            mPluginImportFormats.Add(format);
        }

        /// <summary>
        /// Returns an empty array before any plugin has been added. Otherwise it returns a new
        /// array, so changes to that array do not alter the registry.
        /// </summary>
        public static ImportExportFormat[] GetImportFormats()
        {
            ImportExportFormat[] importFormats = new ImportExportFormat[0];
            if (mPluginImportFormats != null)
                importFormats = (ImportExportFormat[])mPluginImportFormats.ToArray(typeof(ImportExportFormat));

            return importFormats;
        }

        public static void AddExportPlugin(Type type, string code, string description, string fileFilter, string[] settings)
        {
            AddExportPlugin(new ImportExportFormat(code, description, type, fileFilter, settings));
        }

        public static void AddExportPlugin(ImportExportFormat format)
        {
            if (mPluginExportFormats == null)
                mPluginExportFormats = new ArrayList();

            mPluginExportFormats.Add(format);
        }

        public static ImportExportFormat[] GetExportFormats()
        {
            ImportExportFormat[] exportFormats = new ImportExportFormat[0];
            if (mPluginExportFormats != null)
                exportFormats = (ImportExportFormat[])mPluginExportFormats.ToArray(typeof(ImportExportFormat));

            return exportFormats;
        }

        /// <summary>
        /// Null descriptions count as empty strings. A null obj or an object of another type
        /// throws, because of the cast. The comparison is string.CompareTo, which depends on the
        /// current culture.
        /// </summary>
        public int CompareTo(object obj)
        {
            string desc1 = Description;
            if (desc1 == null) desc1 = "";
            string desc2 = ((ImportExportFormat)obj).Description ?? "";
            return desc1.CompareTo(desc2);
        }

        #endregion
    }
}
