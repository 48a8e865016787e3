/*
 * These tests check the ffmpeg argument strings that AppsInformation builds for recording the
 * desktop and the instructor. Each test first fills AppsInformation's static settings through
 * Prepare, then matches fragments of GetSlideParameter and GetInstructorParameter. Every test
 * calls Prepare with all the settings because they are shared static state, so values left by an
 * earlier test would otherwise carry over. The three cases are a camera recording with a 30-minute
 * limit, an audio-only recording with no limit, and a camera recording where the slide is no wider
 * than the instructor and the brightness is negative.
 */
using LANLERA;
using Xunit;

namespace LANLERA.Tests
{
    /// <summary>
    /// 収録: the two ffmpeg command lines that MainWindow.StartRecording starts, built from the
    /// state that Window1.renewSize and recordButton_Click set. AppsInformation is static, so
    /// these tests stay in one class and run one after another.
    /// </summary>
    public class RecordingParameterTests
    {
        /// <summary>
        /// This value goes to SetDateTime and to both parameter methods, and it is expected right
        /// after "slide" or "instructor" in the output file names.
        /// </summary>
        private const string Stamp = "202612131015";
        /// <summary>
        /// The path ends with a backslash because the expected output path is this string followed
        /// directly by the file name.
        /// </summary>
        private const string DataPath = "C:\\Users\\teacher\\Documents\\contents\\";

        // Configuration's values (video 1280x720, instructor width 480) and a 1920x1080 desktop,
        // for which renewSize gives an 800x450 slide beside the instructor.
        private static void Prepare(bool camera, int limitMinutes, int slideWidth, double brightness)
        {
            AppsInformation.dataPath = DataPath;
            AppsInformation.SetVideoRate(2000);
            AppsInformation.SetFPS(15);
            AppsInformation.SetDesktopWidth(1920);
            AppsInformation.SetDesktopHeight(1080);
            AppsInformation.SetSlideWidth(slideWidth);
            AppsInformation.SetSlideHeight(450);
            AppsInformation.SetDetectInstructorHeight(270);
            AppsInformation.SetVideoDevice("USB Camera");
            AppsInformation.SetAudioDevice("Microphone");
            AppsInformation.SetInstructorFlag(camera);
            AppsInformation.SetVolumeLevel(1.5);
            AppsInformation.SetBrightnessLevel(brightness);
            // The limit is given in minutes: 30 is expected as "-t 1800", and 0 is expected to
            // leave out -t entirely.
            AppsInformation.SetLimitTime(limitMinutes);
            AppsInformation.SetDateTime(Stamp);
        }

        [Fact]
        public void RecordingWithCameraBuildsDesktopAndInstructorEncoders()
        {
            Prepare(true, 30, 800, 0.5);

            string slide = AppsInformation.GetSlideParameter(Stamp);
            Assert.Contains("-f gdigrab", slide);
            // The crop keeps the whole 1920x1080 desktop from its origin, then scales it to the
            // 800x450 slide size set in Prepare.
            Assert.Contains("-filter_complex \"fps=15,crop=1920:1080:0:0,scale=800:450\"", slide);
            Assert.Contains(" -t 1800 ", slide);
            Assert.EndsWith(" \"" + DataPath + "slide" + Stamp + ".mp4\"", slide);

            string instructor = AppsInformation.GetInstructorParameter(Stamp);
            Assert.Contains(" -vsync 1 -i video=\"USB Camera\":audio=\"Microphone\" ", instructor);
            // With an 800-wide slide, the instructor stream is expected at 750k rather than the
            // full 2000k rate set in Prepare.
            Assert.Contains(" -b:v 750k ", instructor);
            Assert.Contains("-vf \"eq=1.5:0.5,scale=480:270 ,fps=15\"", instructor);
            Assert.Contains("-af \"volume=1.5\"", instructor);
            Assert.Contains(" -t 1800 ", instructor);
            Assert.EndsWith(" \"" + DataPath + "instructor" + Stamp + ".mp4\"", instructor);
        }

        [Fact]
        public void AudioOnlyWithoutLimitRecordsMp3AndSetsNoDuration()
        {
            // With the camera off, the instructor command is expected to take only the microphone,
            // drop video with -vn, and write an mp3.
            Prepare(false, 0, 800, 0);

            string slide = AppsInformation.GetSlideParameter(Stamp);
            Assert.DoesNotContain(" -t ", slide);

            string instructor = AppsInformation.GetInstructorParameter(Stamp);
            Assert.Contains(" -i audio=\"Microphone\" -vn ", instructor);
            Assert.DoesNotContain("video=", instructor);
            Assert.DoesNotContain("-vsync", instructor);
            Assert.DoesNotContain(" -t ", instructor);
            Assert.EndsWith(" \"" + DataPath + "instructor" + Stamp + ".mp3\"", instructor);
        }

        [Fact]
        public void InstructorKeepsFullRateWhenNotNarrowerThanSlideAndDarkeningKeepsContrast()
        {
            // A slide width of 480 equals the instructor width, so the full video rate is
            // expected, and a negative brightness comes with contrast 1 instead of 1.5.
            Prepare(true, 0, 480, -0.3);

            string instructor = AppsInformation.GetInstructorParameter(Stamp);
            Assert.Contains(" -b:v 2000k ", instructor);
            Assert.Contains("-vf \"eq=1:-0.3,scale=480:270 ,fps=15\"", instructor);
        }
    }
}
