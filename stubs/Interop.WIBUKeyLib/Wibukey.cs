// Stand-in for Interop.WIBUKeyLib, the COM interop of the WIBU-KEY runtime: a device driver that no package
// registry serves. Written from DongleContentProvider's calls alone. No box is attached at start; only a test's own
// call to WibukeyClass.AttachBox attaches one.
using System.Collections.Generic;
using System.Linq;

namespace Interop.WIBUKeyLib
{
    public interface Wibukey
    {
        bool WkBoxSimUsed { get; set; }
        WkSubsystem UsedSubsystem { get; }
        WkBoxEntry UsedBoxEntry { get; }
        WkBox UsedWibuBox { get; }
    }

    public class WibukeyClass : Wibukey
    {
        private static readonly List<(WkBox Box, int FirmCode, int UserCode)> Entries =
            new List<(WkBox, int, int)>();

        /// <summary>
        /// Attaches a box with its entries; called by tests only.
        /// </summary>
        public static void AttachBox(int serialHigh, int serialLow, params (int FirmCode, int UserCode)[] entries)
        {
            var box = new WkBox { SerialHigh = serialHigh, SerialLow = serialLow };
            Entries.AddRange(entries.Select(entry => (box, entry.FirmCode, entry.UserCode)));
        }

        public bool WkBoxSimUsed { get; set; }
        public WkSubsystem UsedSubsystem { get; } = new WkSubsystem();
        public WkBoxEntry UsedBoxEntry { get; } = new WkBoxEntry(Entries);

        public WkBox UsedWibuBox
        {
            get { return UsedBoxEntry.Box; }
        }
    }

    /// <summary>
    ///  Cursor over the subsystems: the local one only.
    /// </summary>
    public class WkSubsystem
    {
        public int MoveType { get; set; }
        public bool EOF { get; private set; } = true;

        public void MoveFirst()
        {
            EOF = false;
        }

        public void MoveNext()
        {
            EOF = true;
        }
    }

    /// <summary>
    ///  Cursor over every entry of every attached box.
    /// </summary>
    public class WkBoxEntry
    {
        private readonly List<(WkBox Box, int FirmCode, int UserCode)> entries;
        private int position;

        internal WkBoxEntry(List<(WkBox Box, int FirmCode, int UserCode)> entries)
        {
            this.entries = entries;
        }

        public bool EOF
        {
            get { return position >= entries.Count; }
        }

        public int FirmCode
        {
            get { return entries[position].FirmCode; }
        }

        public int UserCode
        {
            get { return entries[position].UserCode; }
        }

        internal WkBox Box
        {
            get { return entries[position].Box; }
        }

        public void MoveFirst()
        {
            position = 0;
        }

        public void MoveNext()
        {
            position++;
        }
    }

    public class WkBox
    {
        public int SerialHigh { get; set; }
        public int SerialLow { get; set; }
    }
}
