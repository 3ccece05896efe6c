using System.Linq;
using Xunit;

namespace MotorSkill.Tests
{
    public class StreamAndFeedbackTests
    {
        [Fact]
        public void levenshteinDistanceCountsEdits()
        {
            Assert.Equal(3, LevenshteinDistance.Compute("kitten", "sitting"));
            Assert.Equal(1, LevenshteinDistance.Compute("mai tare", "mai tar"));
            Assert.Equal(5, LevenshteinDistance.Compute("", "sunet"));
            Assert.Equal(5, LevenshteinDistance.Compute("sunet", ""));
        }

        [Fact]
        public void loadedDieFollowsItsWeights()
        {
            int[] weights = { 20, 40, 0, 30, 10 };
            LoadedDie die = new LoadedDie(weights);
            int[] counts = new int[weights.Length];
            const int ROLLS = 20000;
            for (int i = 0; i < ROLLS; i++)
            {
                counts[die.NextValue()]++;
            }

            Assert.Equal(0, counts[2]);
            for (int face = 0; face < weights.Length; face++)
            {
                Assert.InRange((double)counts[face] / ROLLS, weights[face] / 100.0 - 0.02, weights[face] / 100.0 + 0.02);
            }
        }

        [Fact]
        public void eegStreamOpensOnceAndClosesOnlyWhenOpen()
        {
            EEGDataStream stream = new EEGDataStream(raw => { }, emo => { });

            stream.Close();
            stream.Open();
            Assert.Throws<EEGAlreadyOpenedException>(() => stream.Open());
            stream.Close();
        }
    }
}
