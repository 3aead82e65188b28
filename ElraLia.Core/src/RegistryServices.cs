namespace ElraLia.Core;

using System;
using System.Security.AccessControl;
using Microsoft.Win32;

/// <summary>
/// Contains utilitly functions for interacting with 64-bit systems via the Registry.
/// Another objective is to hide the weirdness of handling multivalued strings
/// in the registry.
/// </summary>
/// <remarks>
/// While managed code is typically 32 bit, we must contend with the complification
/// of a 64-bit OS.
/// The registry is the "fravorite place to store user/app/platform configuration 
/// information" in Windows. 
///
/// The registry entries for 32 bit software are found not under 
/// HKEY_LOCAL_MACHINE/SOFTWARE
/// but rather ... 
/// HKEY_LOCAL_MACHINE/SOFTWARE/WOW6432Node
/// Software for 64 bit installs simply goes into "HKEY_LOCAL_MACHINE/SOFTWARE"
/// 
/// The little Procedure Level win 64 thing that actually handles outfitting 
/// the registry to look like a 32 bit application, knowing what you're really up 
/// to is called the 
/// 'Windows-on-Windows32 Emulator'.
/// 
/// So every accessor in this class takes the registry view and hive to open
/// explicitly.
/// </remarks>
public static class RegistryServices
{
   /// <summary>
   /// Root subkey for this product's values, relative to the hive passed into each accessor.
   /// </summary>
   public const string kRegistryBasis = @"SOFTWARE\ElraLia";

   public const string kKeyValueNameDisplayName = "DisplayName";
   public const string kKeyValueNameInstallMode = "InstallMode";
   public const string kKeyValueNameInstallPath = "InstallPath";
   public const string kKeyValueNameMajorVersion = "MajorVersion";
   public const string kKeyValueNameMinorVersion = "MinorVersion";
   public const string kKeyValueNameDotVersion = "DotVersion";
   public const string kKeyValueNameLicense = "License";

   /// <summary>
   /// Determines if a registry subkey is found for a given base key and view.
   /// *this* is what consuming code uses to decide whether to run setup or not.
   /// </summary>
   /// <param name="subKeyPath">Registry path to the subkey</param>
   /// <returns>True if found; otherwise, false</returns>
   /// <remarks>
   /// Note that this method does not care about history and since it is readonly,
   /// the client (caller) does not have to worry about how things appear from
   /// installs done ages ago with the old installer versus installs done with 
   /// the ElraLia.Application.Setup.Executable helper launcher.
   /// </remarks>
   public static bool IsSubKeyKnown(RegistryView view, RegistryHive hive, string subKeyPath)
   {
      // Any failure, including access denied, reads as the key not being there.
      try
      {
         // Load the base registry structure for LOCAL_MACHINE
         // NOTE: Using the suggested deleted command to close...
         using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
         using RegistryKey? appKey = baseKey.OpenSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
         {
            // Opened with read rights only, so a key that exists but cannot be read throws and is
            // reported as unknown.
            return appKey != null;
         }
      }
      catch
      {
         // Squelch any issues
      }
      // Only reached when opening the key threw.
      return false;
   }

   /// <summary>
   /// Determines if a registry value name is found for a given base key and view.
   /// </summary>
   /// <param name="subKeyPath">Registry path to the subkey</param>
   /// <returns>True if found; otherwise, false</returns>
   /// <remarks>
   /// Note that this method does not care about history and since it is readonly,
   /// the client (caller) does not have to worry about how things appear from
   /// installs done ages ago with the old installer versus installs done with 
   /// the ElraLia.Application.Setup.Executable helper launcher.
   /// </remarks>
   public static bool IsKeyValueNameKnown(RegistryView view, RegistryHive hive, string subKeyPath, string keyValueName)
   {
      // Any exception counts as the value name not being known.
      try
      {
         // Load the base registry structure for LOCAL_MACHINE
         // NOTE: Using the suggested deleted command to close...
         using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
         using RegistryKey? appKey = baseKey.OpenSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadSubTree, RegistryRights.ExecuteKey);
         {
            // Missing subkey and missing value both give false; a value that exists with empty
            // data still counts as known.
            return appKey?.GetValue(keyValueName) != null;
         }
      }
      catch
      {
         // Squelch any issues
      }
      // Only reached after an exception.
      return false;
   }

   /// <summary>
   /// Fetches the base key for a specified Registry HIVE, from the specified VIEW.
   /// The client using this method takes on the responsibility to close and dispose
   /// of the used RegistryKey object as soon as the client no longer needs to
   /// access registry information.
   /// </summary>
   /// <returns>The key corresponding to the supplied desire.</returns>
   public static RegistryKey GetBaseKey(RegistryView view, RegistryHive hive)
   {
      // The caller owns the returned key and must dispose it.
      return RegistryKey.OpenBaseKey(hive, view);
   }

   /// <summary>
   /// Fetches a specified key from the registry.
   /// The client using this method takes on the responsibility to close and dispose
   /// of the used RegistryKey object as soon as the client no longer needs to
   /// access registry information.
   /// </summary>
   /// <returns>The key corresponding to the supplied desire.</returns>
   public static RegistryKey GetSubKey(RegistryKey key, string subKeyPath, RegistryKeyPermissionCheck perms )
   {
      // Default and ReadSubTree open with read rights only; ReadWriteSubTree asks for full
      // control. OpenSubKey returns null for a missing path even though the return type is not
      // nullable.
      return perms switch
      {
         RegistryKeyPermissionCheck.ReadSubTree or RegistryKeyPermissionCheck.Default => key.OpenSubKey( subKeyPath, perms, RegistryRights.ExecuteKey),
         RegistryKeyPermissionCheck.ReadWriteSubTree => key.OpenSubKey( subKeyPath, perms, RegistryRights.FullControl),
         _ => throw new InvalidOperationException()
      };
   }

   /// <summary>
   /// Gets the collection of subkeys that are attached to a given subkey.
   /// </summary>
   /// <returns>NULL if the subkey is not found; otherwise, the names of its subkeys</returns>
   public static string[]? GetSubKeyNames(RegistryView view, RegistryHive hive, string subKeyPath, RegistryKeyPermissionCheck perms)
   {
      // Same permission mapping as GetSubKey; null comes back when the subkey does not exist.
      switch (perms)
      {
         // Both keys here are disposed before the caller receives the name array.
         case RegistryKeyPermissionCheck.ReadSubTree:
         case RegistryKeyPermissionCheck.Default:
         {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
            using RegistryKey? key = baseKey.OpenSubKey( subKeyPath, perms, RegistryRights.ExecuteKey );
            return key?.GetSubKeyNames();
         }
         // Full control is asked for even though only names are read, so this branch can fail
         // where the read branch works.
         case RegistryKeyPermissionCheck.ReadWriteSubTree:
         {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
            using RegistryKey? key = baseKey.OpenSubKey( subKeyPath, perms, RegistryRights.FullControl );
            return key?.GetSubKeyNames();
         }
         // Any other permission value throws instead of returning null.
         default:
            throw new InvalidOperationException();
      }
   }

   /// <summary>
   /// Adds or updates a key value.
   /// This method concerns itself only with giver names, and not the underlying
   /// values. It also does everything in one go, preserving whatever keys and key 
   /// values might have been added by other applications.
   /// </summary>
   public static bool AddUpdateKeyValueName( RegistryView view, RegistryHive hive, string subKeyPath, string keyValueName, object value )
   {
      // Load the appropriate base key.
      using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);

      // Check if the key value name already exists, and if so, use it.
      if (IsKeyValueNameKnown(view, hive, subKeyPath, keyValueName))
      {
         using RegistryKey? xKey = GetSubKey(baseKey, subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
         {
            // Uses the typed write path, which picks the value kind from the runtime type and
            // checks the stored value.
            return SetKeyValueNameValue(xKey, keyValueName, value);
         }
      }

      // Otherwise, create the key value name, then save them.
      using RegistryKey? x = baseKey.CreateSubKey(subKeyPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
      // New values skip the typed path: SetValue infers the kind, and success only means the value
      // reads back non-null.
      x?.SetValue(keyValueName, value);
      // A null key from CreateSubKey gives false.
      return x?.GetValue(keyValueName) != null;
   }

   /// <summary>
   /// Deletes the specified value name from a subkey
   /// </summary>
   public static void DeleteSubKeyValueName(RegistryView view, RegistryHive hive, string subKeyPath, string keyValueName)
   {
      using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
      using RegistryKey? key = baseKey.OpenSubKey(subKeyPath, true);
      // The false argument makes a missing value a no-op; a missing subkey is a no-op too because
      // key is null.
      key?.DeleteValue(keyValueName, false);
   }

   /// <summary>
   /// Deletes only a key with no child keys, and throws when the subkey is missing.
   /// </summary>
   public static void DeleteSubKey(RegistryView view, RegistryHive hive, string subKeyPath)
   {
      using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
      // true makes a missing subkey throw.
      baseKey.DeleteSubKey(subKeyPath, true);
   }

   /// <summary>
   /// Deletes the specified key, along with all child keys
   /// </summary>
   public static void DeleteKeySubTree(RegistryView view, RegistryHive hive, string subKeyPath)
   {
      using RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view);
      // Removes the key and all its descendants; true makes a missing subkey throw.
      baseKey.DeleteSubKeyTree(subKeyPath, true);
   }

   /// <summary>
   /// Any exception is reported as the value not existing.
   /// </summary>
   public static bool KeyHasValueName(RegistryKey key, string keyValueName)
   {
      try
      {
         // A null key throws here and is caught, giving false.
         return key.GetValue(keyValueName) != null;
      }
      catch
      {
         // Squelch any issues
      }
      return false;
   }

   /// <summary>
   /// Returns null when the value does not exist; exceptions are not caught.
   /// </summary>
   public static object? GetKeyValueNameValue(RegistryKey key, string keyValueName)
   {
      return key.GetValue(keyValueName);
   }

   /// <summary>
   /// Each branch writes with an explicit value kind, then reads it back to confirm; the check
   /// depends on the type.
   /// </summary>
   public static bool SetKeyValueNameValue(RegistryKey key, string keyValueName, object value)
   {
      // Text and various numeric values stored to the registry
      switch (value)
      {
         // Strings must read back exactly equal.
         case string str:
         {
            key.SetValue( keyValueName, value, RegistryValueKind.String );
            object? refetch = key.GetValue( keyValueName );
            return refetch != null  &&  Convert.ToString(refetch) == str;
         }
         // Ints are written as DWORD and compared as ints.
         case int intVal:
         {
            key.SetValue( keyValueName, value, RegistryValueKind.DWord );
            object? refetch = key.GetValue( keyValueName );
            return refetch != null  &&  Convert.ToInt32(refetch) == intVal;
         }
         // Doubles are written as text, as a new value is stored, in round-trip form so the
         // fraction is kept, and must read back as the same double.
         case double dblVal:
         {
            key.SetValue( keyValueName, dblVal.ToString("R"), RegistryValueKind.String );
            object? refetch = key.GetValue( keyValueName );
            return refetch != null  &&  Convert.ToDouble(refetch) == dblVal;
         }
         // Longs are written as QWORD; the check compares as doubles, so long values above 2^53
         // can compare equal after losing precision.
         case long:
         {
            key.SetValue( keyValueName, value, RegistryValueKind.QWord );
            object? refetch = key.GetValue( keyValueName );
            return refetch != null  &&  Math.Abs(Convert.ToDouble(refetch) - Convert.ToDouble(value)) < System.Double.Epsilon;
         }
         // Multi-strings are only checked by element count, not content.
         case string[] strArray:
         {
            key.SetValue( keyValueName, value, RegistryValueKind.MultiString );
            object? refetch = key.GetValue( keyValueName );
            return refetch != null  &&  ((string[])refetch).LongLength == strArray.LongLength;
         }
         // Byte arrays are written as binary; any other type lets the registry infer the kind, and
         // success only means something reads back.
         default:
         {
            key.SetValue( keyValueName, value, value is byte[] ? RegistryValueKind.Binary : RegistryValueKind.Unknown );
            object? refetch = key.GetValue( keyValueName );
            return refetch != null;
         }
      }
   }
}
