/*
 * Holds the application's settings (subject name, which input modes are on, voice and touch
 * thresholds, and the command list) together with static helpers that the data streams share. The
 * helpers produce millisecond timestamps and convert dates to and from one fixed text pattern.
 * They also turn an object into a single XML element whose attributes are its public property
 * values, turn such an element back into an object, or flatten it into a semicolon-separated line.
 * Command pairs a name with voice and eye strings, and Log records an action and a value between
 * two millisecond times.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace MotorSkill
{
    public class AppConfig
    {

        /*
        Stores data that can change the behaviour of the application.
        Like commands, gestures and input configuration.
        */

        public string subjectName
        {
            get;
            set;
        }

        // Date Time Utilities ---------------------

        private static string dateTimeStringFormat = "yyyy-MM-dd HH.mm.ss.fff";
        private static System.Globalization.CultureInfo dateTimeCultureInfo = System.Globalization.CultureInfo.CurrentCulture;

        /// <summary>
        /// Gives local time in milliseconds since 0001-01-01 by dividing ticks (100 ns each) by
        /// 10,000; for example, 25,000 ticks give 2 ms, because integer division drops the
        /// remainder.
        /// </summary>
        public static long getMsDateTime()
        {
            return DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// The result of TryParseExact is not checked, so text that does not match the pattern
        /// gives default(DateTime), which is DateTime.MinValue, rather than an exception.
        /// </summary>
        public static DateTime StringToDate(string stringDT)
        {
            DateTime converted;
            System.DateTime.TryParseExact(stringDT, dateTimeStringFormat, dateTimeCultureInfo, System.Globalization.DateTimeStyles.None, out converted);
            return converted;
        }

        /// <summary>
        /// Uses the same pattern and culture as StringToDate, so its output parses back to the same
        /// time, down to the millisecond.
        /// </summary>
        public static string DateToString(DateTime dt)
        {
            return dt.ToString(dateTimeStringFormat, dateTimeCultureInfo);
        }

        /// <summary>
        /// Builds an element named after the runtime type, with one attribute per public property
        /// in the order GetProperties returns them, and returns only that element's markup. Each
        /// property value must be non-null, since ToString is called on every one.
        /// </summary>
        public static String convertObjectToXML(Object dataFrame)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement entry = doc.CreateElement(dataFrame.GetType().Name);
            PropertyInfo[] properties = dataFrame.GetType().GetProperties(); // Split all properties from dataFrame object

            for (int i = 0; i < properties.Length; i++)
            {
                String value = properties[i].GetValue(dataFrame).ToString();
                // Any property whose type name contains "Double" is reparsed from its text and
                // rounded to five decimals, so 0.1234567 becomes "0.12346".
                if (properties[i].PropertyType.ToString().Contains("Double"))
                {
                    value = Double.Parse(properties[i].GetValue(dataFrame).ToString()).ToString("0.00000"); // Reduce the number of decimal digits
                }
                entry.SetAttribute(properties[i].Name, value);
            }
            return entry.OuterXml;
        }

        /// <summary>
        /// Reverses convertObjectToXML by position. The type is looked up from namespaceName plus
        /// the element name, the converter for the i-th declared instance field parses the i-th
        /// attribute's text, and the array goes to the constructor that accepts those values.
        /// Attribute order must therefore match the field order and the constructor's parameter
        /// order.
        /// </summary>
        public static Object convertXMLToObject(String namespaceName, String lineXML)
        {
            XElement element = XElement.Parse(lineXML);
            String type = element.Name.LocalName; // Name of the class
            // An element name with no matching type makes Type.GetType return null, and the next
            // line then fails.
            Type myType = Type.GetType(namespaceName + "." + type); // Concatenates the basic namespace ex: (MotorSkill) + class name ex:(AppConfig) and converts it to an object.
            FieldInfo[] myFields = myType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            int cFields = myFields.Count();
            IEnumerable<XAttribute> attributes = element.Attributes();
            int countAttributes = attributes.Count();
            Object[] attr = new Object[countAttributes]; // Create a matrix with length = nVariables in Element
            for (int i = 0; i < cFields; i++)
            {
                TypeConverter myConverter = System.ComponentModel.TypeDescriptor.GetConverter(myFields[i].FieldType);
                attr[i] = myConverter.ConvertFromString(attributes.ElementAt(i).Value); // Get Element value and converts it to appropriate variable. ex: "1" -> 1
            }
            Object myObject = Activator.CreateInstance(myType, attr); // Pass array to class constructor and create object ex: AppConfig(myArray);
            return myObject;
        }

        /// <summary>
        /// Appends each attribute value followed by a semicolon, so &lt;Log action="a"
        /// value="b"/&gt; gives "a;b;". Values are not quoted or escaped, and an element with no
        /// attributes gives an empty string.
        /// </summary>
        public static String convertXMLToCSV(String lineXML)
        {
            String line = "";
            XElement element = XElement.Parse(lineXML);
            IEnumerable<XAttribute> attributes = element.Attributes(); // Get Attributes from Element
            int cAttributes = attributes.Count();
            for (int i = 0; i < cAttributes; i++)
            {
                line += attributes.ElementAt(i).Value + ";"; // Retrieve all Attributes' values from Element
            }
            return line;
        }

        public bool isVoiceInputEnabled
        {
            get;
            set;
        }

        public bool isGestureInputEnabled
        {
            get;
            set;
        }

        public bool isEyeInputEnabled
        {
            get;
            set;
        }

        public bool isEEGInputEnabled
        {
            get;
            set;
        }

        public double voiceLevenshteinDistance
        {
            get;
            set;
        }

        public long voiceCommandLength
        {
            get;
            set;
        }

        public double touchGesturesSeparator
        {
            get;
            set;
        }

        public Command[] commands
        {
            get;
            set;
        }

    }

    public class Command
    {

        public string name
        {
            get;
            set;
        }

        public string voice
        {
            get;
            set;
        }

        public string eye
        {
            get;
            set;
        }
    }

    public class Log
    {

        public String action
        {
            get;
            set;
        }

        public String value
        {
            get;
            set;
        }

        public long start
        {
            get;
            set;
        }

        public long stop
        {
            get;
            set;
        }

        public Log(String action, String value, long start, long stop)
        {
            this.action = action;
            this.value = value;
            this.start = start;
            this.stop = stop;
        }
    }

}
