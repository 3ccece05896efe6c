/*
 * Holds the value types for gaze processing and a string edit-distance helper. An EyePoint, built
 * directly or parsed from an XML element's attributes, combines its two eyes' readings into one
 * position and measures its distance to a LociPoint by wrapping itself in one. Fixations and
 * commands carry a start and a stop time.
 */
using System;
using System.Linq;
using System.Xml;

namespace MotorSkill
{
	public class EyePoint
	{
		public long t { get; set; }
		public double leftGazeX { get; set; }
		public double leftGazeY { get; set; }
		public double rightGazeX { get; set; }
		public double rightGazeY { get; set; }
		public int locus { get; set; }
		public double x
		{
			// A zero reading counts as a missing eye: if only one eye reads zero the other is
			// used, otherwise both are averaged; for example, 0 and 400 give 400, and 300 and 500
			// give 400.
			get { if (leftGazeX == 0 && rightGazeX != 0) { return rightGazeX; } else if (leftGazeX != 0 && rightGazeX == 0) { return leftGazeX; } else { return (leftGazeX + rightGazeX)/2; } }
		}
		public double y
		{
			get { if (leftGazeY == 0 && rightGazeY != 0) { return rightGazeY; } else if (leftGazeY != 0 && rightGazeY == 0) { return leftGazeY; } else { return (leftGazeY + rightGazeY)/2; } }
		}

		public EyePoint(long t, double leftGazeX, double leftGazeY, double rightGazeX, double rightGazeY)
		{
			this.t = t;
			this.leftGazeX = leftGazeX;
			this.leftGazeY = leftGazeY;
			this.rightGazeX = rightGazeX;
			this.rightGazeY = rightGazeY;
		}

		/// <summary>
		/// Reads the timestamp and per-eye gaze attributes from the root element; Parse throws if
		/// an attribute is missing or not numeric in the current culture.
		/// </summary>
		public EyePoint(string xmlString)
		{
			XmlDocument xmlDoc = new System.Xml.XmlDocument();
			xmlDoc.LoadXml(xmlString);

			XmlElement elem = xmlDoc.DocumentElement;
			t = Int64.Parse(elem.GetAttribute("timestamp"));
			leftGazeX = Double.Parse(elem.GetAttribute("left_gaze_x"));
			leftGazeY = Double.Parse(elem.GetAttribute("left_gaze_y"));
			rightGazeX = Double.Parse(elem.GetAttribute("right_gaze_x"));
			rightGazeY = Double.Parse(elem.GetAttribute("right_gaze_y"));
		}
		public bool isValid()
		{
			// A sample is invalid only when the derived x and y are both zero.
			return (x != 0 || y != 0);
		}
		public double distanceTo(LociPoint p)
		{
				LociPoint lp = new LociPoint(x, y);
				return lp.distanceTo(p);
		}
	}
	public class LociPoint
	{
			public double x { get; set; }
			public double y { get; set; }

			public LociPoint(double x, double y)
			{
					this.x = x;
					this.y = y;
			}
			public double distanceTo(LociPoint p)
			{
					double dx = this.x - p.x;
					double dy = this.y - p.y;
					return Math.Sqrt(dx * dx + dy * dy);
			}

	}
	class Fixation
	{
		public int id { get; set; }
		public long start { get; set; }
		public long stop { get; set; }
	}
	class EyeCommand
	{
		public string id { get; set; }
		public long start { get; set; }
		public long stop { get; set; }
	}
	public class FeedbackMessage
	{
		public long timestamp { get; set; }
		public int type { get; set; }

		public FeedbackMessage(long timestamp, int type)
		{
			this.timestamp = timestamp;
			this.type = type;
		}
	}
	public static class LevenshteinDistance
	{
			/// <summary>
			/// Classic dynamic-programming edit distance with unit costs for insertion, deletion
			/// and substitution; d[i,j] is the distance between the first i characters of s and the
			/// first j of t, so "kitten" to "sitting" gives 3.
			/// </summary>
			public static int Compute(string s, string t)
			{
					int n = s.Length;
					int m = t.Length;
					var d = new int[n + 1, m + 1];

					// easy cases
					if (n == 0)
					{
							return m;
					}

					if (m == 0)
					{
							return n;
					}

					// Row and column zero hold the distances from empty prefixes.
					for (var i = 0; i <= n; d[i, 0] = i++)
					{
					}

					for (var j = 0; j <= m; d[0, j] = j++)
					{
					}

					// main calculation

					for (var i = 1; i <= n; i++)
					{
							for (var j = 1; j <= m; j++)
							{
									var cost = (t[j - 1] == s[i - 1]) ? 0 : 1;

									d[i, j] = Math.Min(
											Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1),
											d[i - 1, j - 1] + cost);
							}
					}

					return d[n, m];
			}
	}
}
