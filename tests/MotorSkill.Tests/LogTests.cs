using System;
using System.Globalization;
using Xunit;

namespace MotorSkill.Tests
{
    public class LogTests
    {
        private static readonly string SEPARATOR = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

        [Fact]
        public void aLoggedCommandBecomesOneCsvLine()
        {
            string line = AppConfig.convertObjectToXML(new Log("Voce", "mai tare", 5, 7));

            Assert.Equal("<Log action=\"Voce\" value=\"mai tare\" start=\"5\" stop=\"7\" />", line);
            Assert.Equal("Voce;mai tare;5;7;", AppConfig.convertXMLToCSV(line));
        }

        [Fact]
        public void doublesAreCutToFiveDecimalsAndRebuildByPosition()
        {
            string line = AppConfig.convertObjectToXML(new Point(5, 3.14159265, 2));
            Assert.Equal("<Point T=\"5\" X=\"3" + SEPARATOR + "14159\" Y=\"2" + SEPARATOR + "00000\" />", line);

            Point point = (Point)AppConfig.convertXMLToObject("MotorSkill", line);
            Assert.Equal(5, point.T);
            Assert.Equal(3.14159, point.X);
            Assert.Equal(2, point.Y);
        }

        [Fact]
        public void datesRoundTripAndOtherFormatsGiveMinValue()
        {
            DateTime date = new DateTime(2026, 12, 14, 11, 35, 20, 123);

            Assert.Equal(date, AppConfig.StringToDate(AppConfig.DateToString(date)));
            Assert.Equal(DateTime.MinValue, AppConfig.StringToDate("14/12/2026 11:35"));
        }
    }
}
