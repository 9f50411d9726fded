/*
 * Builds and refreshes a shared, static list of dongle records from two sources: WIBU boxes walked
 * through the COM interop, and CodeMeter boxes queried through the CodeMeter .NET API. The static
 * constructor loads the referenced CodeMeter assembly, records whether that worked, and fills the
 * list, and Refresh repeats the fill later. Each fill clears the list and then appends WIBU
 * entries before CodeMeter entries, so callers see only the latest scan. Failures are logged and
 * swallowed, so a missing runtime or a faulty box yields a shorter list rather than an exception.
 */
using torneTec.SessionManager;
using Interop.WIBUKeyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace torneTec.SessionManagerGUI.Dongles
{
    /// <summary>
    /// Access CodeMeter and WIBU dongles. 
    /// </summary>
    public static class DongleContentProvider
    {
        /// <summary>
        /// Written to the subsystem cursor's MoveType before the walk starts, and written again for
        /// every subsystem inside the loop.
        /// </summary>
        private const int WibuSubsystemMoveType = 1;

        /// <summary>
        /// Access flags OR'd into the CodeMeter access controls; their values are passed through to
        /// the API unchanged.
        /// </summary>
        private const CodeMeter.CmAccess.Option CmAccessLocalOnly = (CodeMeter.CmAccess.Option)0x00080000;
        private const CodeMeter.CmAccess.Option CmAccessNoUserLimit = (CodeMeter.CmAccess.Option)0x00000100;
        private const CodeMeter.CmAccess.Option CmAccessForce = (CodeMeter.CmAccess.Option)0x00010000;

        private const CodeMeter.CmAccessOption CmAccessDefault = 0;
        private const CodeMeter.CmGetBoxesOption CmGetBoxesLocal = (CodeMeter.CmGetBoxesOption)1;
        private const CodeMeter.CmGetInfoOption CmGetInfoUserData = (CodeMeter.CmGetInfoOption)4;
        /// <summary>
        /// Only user data entries whose Ctrl equals this value are decoded when looking for the
        /// license id.
        /// </summary>
        private const uint UserDataTypeData = 1024;

        /// <summary>
        /// Becomes true only after the CodeMeter assembly loads. While it is false, AddCmDongles
        /// skips every CodeMeter query, so a scan lists WIBU dongles only.
        /// </summary>
        private static readonly bool CodeMeterRuntimeAvailable;

        static DongleContentProvider()
        {
            // Created before anything else, so the property is never null, even when loading fails
            // and no scan runs.
            Dongles = new List<Dongle>();

            // Only referenced assemblies whose name contains the given text are loaded. If none
            // matches, the flag stays false and no scan happens here, so the list stays empty
            // until Refresh is called. Each match triggers a full scan, and because a scan clears
            // the list first, the list ends up holding the result of the last one.
            try
            {
                //Resolve assemblies on demand for CodeMeter runtime library
                foreach (AssemblyName referencedAssembly in
                    Assembly.GetExecutingAssembly().GetReferencedAssemblies().Where(
                        referencedAssembly =>
                            referencedAssembly.Name.Contains(
                                "WibuCmNET")))
                {
                    Assembly.Load(referencedAssembly.FullName);
                    CodeMeterRuntimeAvailable = true;
                    CollectDongles();
                }
            }
            catch (Exception exception)
            {
                // Reached mainly from a failing load, because both scan methods catch their own
                // exceptions.
                CodeMeterRuntimeAvailable = false;
                SessionManagerLogging.WriteExceptionLogEntry(typeof(DongleContentProvider), true,
                    "The WIBU runtime is not available. No CodeMeter dongles can be accessed.", exception);
            }
        }

        /// <summary>
        ///   List of CodeMeter dongles.
        /// </summary>
        public static List<Dongle> Dongles { get; }

        /// <summary>
        ///  Triggers a refresh of the CodeMeter dongle list.
        /// </summary>
        public static void Refresh()
        {
            // Rebuilds the same list instance, so callers already holding Dongles see the new
            // contents.
            CollectDongles();
        }

        private static void CollectDongles()
        {
            // Clearing first keeps repeated scans from adding the same dongle twice.
            Dongles.Clear();
            AddWibuDongles(Dongles);
            AddCmDongles(Dongles);
        }

        private static void AddWibuDongles(List<Dongle> collection)
        {
            try
            {
                // Both settings are applied before MoveFirst, so the whole walk runs with them.
                Wibukey wk = new WibukeyClass();
                wk.WkBoxSimUsed = false;
                wk.UsedSubsystem.MoveType = WibuSubsystemMoveType;

                wk.UsedSubsystem.MoveFirst();

                // The walk uses nested cursors: for each subsystem, every box entry is visited,
                // and each cursor's MoveNext advances it until its EOF is true.
                while (!wk.UsedSubsystem.EOF)
                {
                    wk.UsedSubsystem.MoveType = WibuSubsystemMoveType;

                    wk.UsedBoxEntry.MoveFirst();
                    while (!wk.UsedBoxEntry.EOF)
                    {
                        // Only entries with this firm code become dongles. The serial numbers are
                        // read from UsedWibuBox at the moment the entry matches.
                        if (wk.UsedBoxEntry.FirmCode == 470)
                        {
                            Dongle dongle = new Dongle();

                            dongle.LicenseIdentificationNumber = wk.UsedBoxEntry.UserCode;
                            dongle.SerialHigh = wk.UsedWibuBox.SerialHigh;
                            dongle.SerialLow = wk.UsedWibuBox.SerialLow;
                            dongle.IsCodeMeterDongle = false;

                            collection.Add(dongle);
                        }

                        wk.UsedBoxEntry.MoveNext();
                    }

                    wk.UsedSubsystem.MoveNext();
                }
            }
            catch (Exception exception)
            {
                // Any failure ends the WIBU walk. Entries already added stay in the list, and the
                // CodeMeter scan still runs afterwards.
                SessionManagerLogging.WriteExceptionLogEntry(typeof(DongleContentProvider), true, exception,
                    "AddWibuDongles");
            }
        }

        private static void AddCmDongles(List<Dongle> collection)
        {
            try
            {
                if (CodeMeterRuntimeAvailable)
                {
                    CodeMeter.Api api = new CodeMeter.Api();
                    CodeMeter.CmAccess2 cmAccess = new CodeMeter.CmAccess2();
                    cmAccess.Ctrl |= CmAccessLocalOnly;
                    cmAccess.Ctrl |= CmAccessNoUserLimit;
                    cmAccess.Ctrl |= CmAccessForce;

                    // Opens a system session with the three access flags combined. A null handle
                    // means no session, and then no CodeMeter dongle is added.
                    CodeMeter.HCMSysEntry hSession = api.CmAccess2(CmAccessDefault, cmAccess);
                    if (hSession != null)
                    {
                        // Lists boxes with the local option. Each box is then opened separately to
                        // read its user data.
                        CodeMeter.CmBoxInfo[] cmbi = api.CmGetBoxes(hSession, CmGetBoxesLocal);
                        if (cmbi != null)
                            foreach (CodeMeter.CmBoxInfo boxInfo in cmbi)
                            {
                                // The per-box try keeps one failing box from stopping the scan of
                                // the others.
                                try
                                {
                                    // -1 marks that no id was found. A box keeps this value unless
                                    // one of its user data entries yields a number, and boxes left
                                    // at -1 are not added.
                                    int licenseItemId = -1;

                                    //Read user data to extract id
                                    CodeMeter.CmAccess access = new CodeMeter.CmAccess
                                    {
                                        Ctrl = CmAccessNoUserLimit | CmAccessForce,
                                        FirmCode = 102372,
                                        ProductCode = 1,
                                        BoxInfo = boxInfo
                                    };

                                    // Opens the box for the given firm and product code. If this
                                    // returns null, the box is skipped without logging.
                                    CodeMeter.HCMSysEntry hSessionIdentity =
                                        api.CmAccess(CmAccessDefault, access);
                                    if (hSessionIdentity != null)
                                    {
                                        CodeMeter.CmEntryData[] data =
                                            api.CmGetInfo(hSessionIdentity, CmGetInfoUserData) as
                                                CodeMeter.CmEntryData[];
                                        if (data != null)
                                        {
                                            foreach (CodeMeter.CmEntryData cmEntryData in data)
                                            {
                                                if (cmEntryData.Ctrl == UserDataTypeData)
                                                {
                                                    // The byte count passed is DataLen * 2, so DataLen
                                                    // is taken as a count of two-byte UTF-16 units. For
                                                    // example, DataLen 6 decodes 12 bytes into 6
                                                    // characters.
                                                    string entryData = new System.Text.UnicodeEncoding()
                                                        .GetString(cmEntryData.Data, 0,
                                                            (int) cmEntryData.DataLen * 2);

                                                    // Takes the first '#' followed by digits. For
                                                    // example, 'Key #4711 A' matches '#4711', the '#' is
                                                    // removed, and 4711 becomes the id. A digit run too
                                                    // long for Int32 fails TryParse and leaves the id
                                                    // unchanged. When several entries match, the last
                                                    // successful one wins.
                                                    Regex regex = new Regex(@"#\d+");
                                                    Match match = regex.Match(entryData);
                                                    if (match.Success &&
                                                        Int32.TryParse(match.Value.Remove(0, 1), out int idMatched))
                                                    {
                                                        licenseItemId = idMatched;
                                                    }
                                                }
                                            }
                                        }

                                        if (licenseItemId == -1)
                                        {
                                            SessionManagerLogging.WriteErrorLogEntry(
                                                "Could not extract license id from CMDongle.");
                                        }

                                        // The identity session is released before the dongle is
                                        // built, while the system session is released only after
                                        // all boxes are done.
                                        api.CmRelease(hSessionIdentity);
                                    }

                                    if (licenseItemId != -1)
                                    {
                                        Dongle dongle = new Dongle();

                                        dongle.LicenseIdentificationNumber = licenseItemId;
                                        // BoxMask and SerialNumber fill the same fields that the
                                        // WIBU branch fills from SerialHigh and SerialLow.
                                        dongle.SerialHigh = boxInfo.BoxMask;
                                        dongle.SerialLow = (int) boxInfo.SerialNumber;
                                        dongle.IsCodeMeterDongle = true;

                                        collection.Add(dongle);
                                    }
                                }
                                catch (Exception exception)
                                {
                                    SessionManagerLogging.WriteExceptionLogEntry(typeof(DongleContentProvider), true,
                                        "An error occurred while trying to collect local CMDongles.",
                                        exception, "AddCmDongles");
                                }
                            }

                        api.CmRelease(hSession);
                    }
                }
            }
            catch (Exception exception)
            {
                SessionManagerLogging.WriteExceptionLogEntry(typeof(DongleContentProvider), true,
                    "An error occurred while trying to examine the local CMDongles.",
                    exception, "AddCmDongles");
            }
        }
    }
}
