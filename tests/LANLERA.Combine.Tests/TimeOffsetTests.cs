using System;
using System.Diagnostics;
using System.IO;
using LANLERA;
using Xunit;

namespace LANLERA.Combine.Tests
{
    /// <summary>
    /// 合成: Window4 reads the offset between the instructor and slide files with
    /// AppsInformation.GetTimeOffset, which runs Debian's real ffprobe on files made by ffmpeg.
    /// </summary>
    public class TimeOffsetTests
    {
        // Makes a short mp4 with Debian's ffmpeg from its built-in test sources.
        private static void MakeVideo(string path, double seconds, bool withAudio)
        {
            string d = seconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            string args = "-nostdin -y -loglevel error -f lavfi -i testsrc=duration=" + d + ":size=160x120:rate=20";
            if (withAudio)
                args += " -f lavfi -i sine=duration=" + d;
            Process p = Process.Start(new ProcessStartInfo("ffmpeg", args + " \"" + path + "\"") { UseShellExecute = false });
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }

        [Fact]
        public void OffsetIsInstructorLessSlideAndDurationIsTheLongerFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lanlera-combine-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                string instructor = Path.Combine(dir, "instructor.mp4");
                string slide = Path.Combine(dir, "slide.mp4");
                MakeVideo(instructor, 3, true);
                MakeVideo(slide, 1.45, false);

                AppsInformation.toolPath = "/usr/bin/";
                AppsInformation.ffprobe_exename = "ffprobe";

                // The instructor file is longer: ffprobe reports 3.00 s and 1.45 s, and the
                // difference of 1.55 s is cut toward zero to 0.1 s.
                Assert.Equal(1.5, AppsInformation.GetTimeOffset(instructor, slide));
                Assert.Equal(3.0, AppsInformation.GetContentDuration());

                // The slide file is longer: the offset turns negative, the duration stays.
                Assert.Equal(-1.5, AppsInformation.GetTimeOffset(slide, instructor));
                Assert.Equal(3.0, AppsInformation.GetContentDuration());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
