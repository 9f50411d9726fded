/*
 * Checks that DongleContentProvider.Refresh lists boxes attached to both dongle APIs, with
 * WIBU-KEY entries first.
 */
using System.Linq;
using CodeMeter;
using Interop.WIBUKeyLib;
using torneTec.SessionManagerGUI.Dongles;
using Xunit;

namespace torneTec.SessionManagerGUI.Tests
{
    public class DongleContentProviderTests
    {
        [Fact]
        public void Refresh_ListsWibuEntriesOfFirmCode470_AndCodeMeterBoxesWithLicenseId()
        {
            // Only firm code 470 is expected to yield a WIBU-KEY dongle (licence 17, serial
            // 12-3456), and only the CodeMeter text "Licence #42" to yield licence 42.
            WibukeyClass.AttachBox(12, 3456, (999, 1), (470, 17));
            Api.AttachBox(3, 1000001, (102372, 1, "Licence #42"));
            Api.AttachBox(3, 1000002, (102372, 1, "no licence"));

            DongleContentProvider.Refresh();

            Assert.Equal(new[] { "17 12 3456 False", "42 3 1000001 True" },
                DongleContentProvider.Dongles.Select(dongle => string.Join(" ", dongle.LicenseIdentificationNumber,
                    dongle.SerialHigh, dongle.SerialLow, dongle.IsCodeMeterDongle)));
        }
    }
}
