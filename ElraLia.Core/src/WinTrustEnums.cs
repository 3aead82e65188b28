namespace ElraLia.Core
{
    #region Helper classes

    /// <summary>
    /// Values are fixed integers, presumably handed to unmanaged code, so they must not be
    /// renumbered or reordered.
    /// </summary>
    internal enum UiChoice
    {
        All = 1,        // Default, shows all installation status dialog boxes.
        NoUI = 2,       // No dialog boxes of any type appear.
        NoBad = 3,      // Shows installation status dialog boxes only if there is a problem.
        NoGood = 4,     // Shows installation status dialog boxes only if the installation succeeds.
    }

    internal enum RevocationCheckFlags
    {
        None = 0,
        WholeChain = 1,
    }

    /// <summary>
    /// Each member keeps an explicit value; inserting or reordering members would change what the
    /// receiving side sees.
    /// </summary>
    internal enum StateAction
    {
        Ignore = 0x00000000,
        Verify = 0x00000001,
        Close = 0x00000002,
        AutoCache = 0x00000003,
        AutoCacheFlush = 0x00000004
    }

    internal enum UIContext
    {
        Execute = 0,
        Install = 1
    }

    internal enum UnionChoice
    {
        File = 1,
        Catalog = 2,
        Blob = 3,
        Signer = 4,
        Cert = 5
    }

    internal enum AllocMethod
    {
        HGlobal,
        CoTaskMem
    }

    /// <summary>
    /// Bit flags meant to be OR-ed together, e.g. RevocationCheckNone | HashOnly gives 16 + 512 =
    /// 528; the gap at 8 is intentional and new members must stay powers of two.
    /// </summary>
    internal enum TrustProviderFlags
    {
        UseIE4Trust = 1,           // Use IE4 trust policy.
        NoIE4Chain = 2,            // Don't create a chain.
        NoPolicyUsage = 4,         // Don't check trust policy.
        RevocationCheckNone = 16,  // Don't check certificate revocation.
        RevocationCheckEndCert = 32,    // Check certificate revocation effective at the end time of the signature.
        RevocationCheckChain = 64,      // Check certificate revocation effective during the signature.
        /// <summary>
        /// The spelling is kept as it stands because callers refer to the member by name.
        /// </summary>
        RecovationCheckChainExcludeRoot = 128, // As defined in WinTrust.
        Safer = 256,               // Not supported.
        HashOnly = 512,            // Use hash-only verification.
        UseDefaultOSVerCheck = 1024,    // Use the default policy verifier for verifying the software publishing credentials of a file.
        LifetimeSigning = 2048,    // Lifetime verification.
    }

    #endregion
}
