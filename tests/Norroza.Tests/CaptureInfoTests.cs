/*
 * Checks that CaptureInfo reads a job INI: the document, device and paper values, the capture file
 * per type, and the empty or zero values when the file does not exist. The assembly attribute runs
 * all tests one after another, because tests here change process-wide state such as trace
 * listeners, environment variables and saved settings.
 */
using System.IO;
using Norroza.Capture;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norroza.Tests
{
    public class CaptureInfoTests
    {
        [Fact]
        public void ReadsTheJobIniThroughTheProfileCalls()
        {
            string ini = Path.GetTempFileName();
            // The lower-case section name and the spaces around "=" in the name line also test
            // that the profile calls match sections without regard to case and trim the value.
            File.WriteAllText(ini,
                "[document]\r\nname = Quarterly report.doc\r\nCopies=2\r\nCollate=1\r\nOrientation=2\r\n" +
                "PaperSizeName=A4 is the paper\r\nPaperWidth=2100\r\nPaperLength=2970\r\nPages=7\r\n" +
                "[Device]\r\nDeviceName=PDF101\r\n" +
                "[PDF]\r\nCount=2\r\nFile0=/tmp/first.pdf\r\nFile1=/tmp/second.pdf\r\n" +
                "[TXT]\r\nCount=1\r\nFile0=/tmp/job.txt\r\n");

            CaptureInfo info = new CaptureInfo(ini);

            Assert.Equal("Quarterly report.doc", info.DocumentName);
            Assert.Equal("PDF101", info.DeviceName);
            Assert.Equal("A4 is the paper", info.PaperSizeName);
            // Keys absent from the file give an empty string for text values and zero for numbers,
            // as Bin and HorizontalResolution show.
            Assert.Equal(string.Empty, info.Bin);
            Assert.Equal(2, info.Copies);
            Assert.True(info.Collate);
            // Orientation=2 is read as landscape.
            Assert.True(info.Landscape);
            Assert.Equal(2100, info.Width);
            Assert.Equal(2970, info.Height);
            Assert.Equal(7, info.Pages);
            Assert.Equal(0, info.HorizontalResolution);
            // Conversions equals the sum of the two Count values, 2 and 1. Captures keeps one path
            // per type, the first one listed, so it holds two entries.
            Assert.Equal(3, info.Conversions);
            Assert.Equal(2, info.Captures.Count);
            Assert.Equal("/tmp/first.pdf", info.Captures[CaptureType.PDF]);
            Assert.Equal("/tmp/job.txt", info.Captures[CaptureType.TXT]);
        }

        [Fact]
        public void MissingFileGivesEmptyValuesAndNoCaptures()
        {
            CaptureInfo info = new CaptureInfo(Path.Combine(Path.GetTempPath(), "no-such-job.ini"));

            Assert.Equal(string.Empty, info.DocumentName);
            Assert.Equal(0, info.Copies);
            Assert.False(info.Landscape);
            Assert.Equal(0, info.Conversions);
            // With no file there is no capture dictionary at all, so Captures is null rather than
            // empty.
            Assert.Null(info.Captures);
        }
    }
}
