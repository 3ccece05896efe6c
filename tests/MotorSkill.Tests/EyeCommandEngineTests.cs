using System.Linq;
using Xunit;

namespace MotorSkill.Tests
{
    public class EyeCommandEngineTests
    {
        // The screen and sizes that EyeCommandEngineFactory is given by the program.
        private const double SCREEN_WIDTH = 1920;
        private const double SCREEN_HEIGHT = 1080;
        private static readonly double BEZEL_OFFSET = 0.5 / 2.54 * 96;
        private static readonly double LOCI_RADIUS = 4 / 2.54 * 96;

        private static EyeCommandEngine createEngine(string[] dictionary, int algorithm = 1)
        {
            double bezelMinX = 0 - BEZEL_OFFSET;
            double bezelMaxX = SCREEN_WIDTH + BEZEL_OFFSET;
            double bezelMinY = 0 - BEZEL_OFFSET;
            double bezelMaxY = SCREEN_HEIGHT + BEZEL_OFFSET;
            return new EyeCommandEngine
            {
                inchToCm = 2.54,
                wpfDPI = 96,
                screenWidth = SCREEN_WIDTH,
                screenHeight = SCREEN_HEIGHT,
                bezelOffsetX = BEZEL_OFFSET,
                bezelOffsetY = BEZEL_OFFSET,
                bezelMinX = bezelMinX,
                bezelMaxX = bezelMaxX,
                bezelMinY = bezelMinY,
                bezelMaxY = bezelMaxY,
                algorithm = algorithm,
                lociRadius = LOCI_RADIUS,
                minFixationTime = 200,
                minFixationsInCommand = 3,
                maxFixationsInCommand = 3,
                maxTravelTime = 2000,
                lociPoints = new[] {
                    new LociPoint(bezelMinX, bezelMinY),
                    new LociPoint(SCREEN_WIDTH / 2, bezelMinY),
                    new LociPoint(bezelMaxX, bezelMinY),
                    new LociPoint(bezelMaxX, SCREEN_HEIGHT / 2),
                    new LociPoint(bezelMaxX, bezelMaxY),
                    new LociPoint(SCREEN_WIDTH / 2, bezelMaxY),
                    new LociPoint(bezelMinX, bezelMaxY),
                    new LociPoint(bezelMinX, SCREEN_HEIGHT / 2)
                },
                dictionary = dictionary
            };
        }

        // A sample as the tracker's callback and onEyeTrackerData build it.
        private static EyePoint sample(long t, double leftX, double leftY, double rightX, double rightY)
        {
            EyeTrackerDataFrame frame = new EyeTrackerDataFrame { timestamp = t, left_gaze_x = leftX, left_gaze_y = leftY, right_gaze_x = rightX, right_gaze_y = rightY };
            return new EyePoint(AppConfig.convertObjectToXML(frame));
        }

        // Looks at each point for 300 ms, a sample every 50 ms; returns the last command given.
        private static EyeCommand dwell(EyeCommandEngine eng, ref long t, params LociPoint[] points)
        {
            EyeCommand command = null;
            foreach (LociPoint point in points)
            {
                for (int i = 0; i <= 6; i++, t += 50)
                {
                    command = eng.addEyePoint(sample(t, point.x, point.y, point.x, point.y)) ?? command;
                }
            }
            return command;
        }

        private static LociPoint[] lociOf(EyeCommandEngine eng, string key)
        {
            return key.Select(c => eng.lociPoints[c - '0']).ToArray();
        }

        [Fact]
        public void gazeOnTheLociOfAConfiguredKeyGivesItsCommand()
        {
            Command[] commands = ConfigTests.loadShippedConfig().commands;
            EyeCommandEngine eng = createEngine(commands.Select(c => c.eye).ToArray());
            long t = 1000000;

            EyeCommand command = dwell(eng, ref t, lociOf(eng, commands[3].eye));

            Assert.Equal(3, System.Array.FindIndex(commands, c => c.eye == command.id));
            Assert.Equal(1000000, command.start);
            Assert.Equal(1000000 + 350 * 2 + 200, command.stop);
        }

        [Fact]
        public void sequentialAlgorithmPicksTheFreshestMatchingEntry()
        {
            EyeCommandEngine eng = createEngine(new[] { "12", "02" }, 2);
            long t = 0;

            Assert.Equal("12", dwell(eng, ref t, lociOf(eng, "012")).id);
        }

        [Fact]
        public void noCommandWithoutRecentFixationsOnTheLoci()
        {
            EyeCommandEngine eng = createEngine(new[] { "012" });
            long t = 0;

            // Away from every locus, at the screen's centre
            Assert.Equal(eng.lociPoints.Length, eng.getLocus(sample(0, 960, 540, 960, 540)));
            Assert.Null(dwell(eng, ref t, new LociPoint(960, 540), new LociPoint(960, 540)));

            // The first fixation is older than maxTravelTime when the last one ends
            dwell(eng, ref t, lociOf(eng, "0"));
            t += 2000;
            Assert.Null(dwell(eng, ref t, lociOf(eng, "12")));
        }

        [Fact]
        public void beyondTheBezelAPointIsTakenWithinTwiceTheRadius()
        {
            EyeCommandEngine eng = createEngine(null);
            LociPoint bottomMiddle = eng.lociPoints[5];
            double y = 1.5 * LOCI_RADIUS;

            Assert.Equal(5, eng.getLocus(sample(0, bottomMiddle.x, bottomMiddle.y + y, bottomMiddle.x, bottomMiddle.y + y)));
            Assert.Equal(eng.lociPoints.Length, eng.getLocus(sample(0, bottomMiddle.x, bottomMiddle.y - y, bottomMiddle.x, bottomMiddle.y - y)));
        }

        [Fact]
        public void anEyeAtZeroIsUntracked()
        {
            EyeCommandEngine eng = createEngine(null);
            LociPoint rightMiddle = eng.lociPoints[3];

            Assert.Equal(3, eng.getLocus(sample(0, 0, 0, rightMiddle.x, rightMiddle.y)));
            Assert.False(sample(0, 0, 0, 0, 0).isValid());
        }
    }
}
