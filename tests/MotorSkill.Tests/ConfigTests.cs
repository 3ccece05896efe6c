using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Xunit;

namespace MotorSkill.Tests
{
    public class ConfigTests
    {
        // The config.xml that ships with the program, read as loadConfigData reads it.
        public static AppConfig loadShippedConfig()
        {
            using (FileStream fileStream = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "config.xml")))
            {
                return (AppConfig)new XmlSerializer(typeof(AppConfig)).Deserialize(fileStream);
            }
        }

        [Fact]
        public void shippedConfigHoldsSevenCommandsWithDistinctEyeKeys()
        {
            Command[] commands = loadShippedConfig().commands;

            Assert.Equal(7, commands.Length);
            Assert.All(commands, c => Assert.False(string.IsNullOrEmpty(c.name) || string.IsNullOrEmpty(c.voice) || string.IsNullOrEmpty(c.eye)));
            Assert.Equal(7, commands.Select(c => c.eye).Distinct().Count());
        }
    }
}
