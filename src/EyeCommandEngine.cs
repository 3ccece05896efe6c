/*
 * Turns a stream of gaze samples into commands. addEyePoint snaps each sample to its nearest locus
 * via getLocus, keeps it, and asks isFixation whether the gaze has dwelt on that locus. Fixations
 * on successive distinct loci form a sequence of locus indices. Once the sequence is long enough,
 * it is matched against the dictionary, and a match yields an EyeCommand and clears the pending
 * fixations.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MotorSkill
{
	class EyeCommandEngine
	{
			private List<EyePoint> eyePoints;
			/// <summary>
			/// Pending fixations on successive distinct loci, oldest first.
			/// </summary>
			private List<Fixation> fixations;

			public double inchToCm { get; set; }
			public double wpfDPI { get; set; }
			public double screenWidth { get; set; }
			public double screenHeight { get; set; }
			public double bezelOffsetX { get; set; }
			public double bezelOffsetY { get; set; }
			public double bezelMinX { get; set; }
			public double bezelMaxX { get; set; }
			public double bezelMinY { get; set; }
			public double bezelMaxY { get; set; }
			public int algorithm { get; set; }
			public double lociRadius { get; set; }
			public int minFixationTime { get; set; }
			public int minFixationsInCommand { get; set; }
			public int maxFixationsInCommand { get; set; }
			public int maxTravelTime { get; set; }
			public LociPoint[] lociPoints { get; set; }
			public string[] dictionary { get; set; }
		public EyeCommandEngine()
		{
			eyePoints = new List<EyePoint>();
			fixations = new List<Fixation>();
		}

		/// <summary>
		/// Walks back over the unbroken run of samples on the newest sample's locus and stops at
		/// the first one at least minFixationTime older, so the fixation starts there rather than
		/// at the run's beginning; returns null for the no-locus index or a run that is too short.
		/// </summary>
		public Fixation isFixation(List<EyePoint> points)		{
				Fixation fixation = null;
				if (points.Count > 0 && points.Last().locus < lociPoints.Length)
				{
						for (int i = points.Count - 2; i >= 0; --i)
						{
								if (points.ElementAt(i).locus != points.Last().locus)
								{
										break;
								}
								if (points.Last().t - points.ElementAt(i).t >= minFixationTime)
								{
										fixation = new Fixation();
										fixation.start = points.ElementAt(i).t;
										fixation.stop = points.Last().t;
										fixation.id = points.Last().locus;
										break;
								}
						}
				}
				return fixation;
		}

		public int getLocus(EyePoint point)
		{
				// lociPoints.Length is the no-locus result for invalid or distant samples.
				int minIndex = lociPoints.Length;
				double minDistance = Double.MaxValue;
				if (point.isValid())
				{
						double allowedFactor = 1.0;
						// Outside the bezel bounds the accepted distance doubles; with radius 50,
						// a distance of 80 passes only there.
						if (point.x < bezelMinX || point.x > bezelMaxX || point.y < bezelMinY || point.y > bezelMaxY)
						{
								allowedFactor = 2.0;
						}
						for (int i = 0; i < lociPoints.Length; ++i)
						{
								double value = point.distanceTo(lociPoints[i]);
								if (value < minDistance)
								{
										minDistance = value;
										minIndex = i;
								}
						}
						if (minDistance <= (allowedFactor * lociRadius))
						{
								return minIndex;
						}
						return lociPoints.Length;
				}
				return lociPoints.Length;
		}

		public EyeCommand addEyePoint(EyePoint point)		{
				// Drops fixations that ended more than maxTravelTime before this sample, which
				// breaks sequences that have long gaps.
				while (fixations.Count > 0 && fixations.First().stop < (point.t - maxTravelTime))
				{
						fixations.RemoveAt(0);
				}
				point.locus = getLocus(point);
				eyePoints.Add(point);
				string command = "";
        long highestFreshness = 0;
				Fixation currentFixation = isFixation(eyePoints);
				if (currentFixation != null)
				{
						if (fixations.Count == 0)
						{
								fixations.Add(currentFixation);
						}
						else {
								// Repeated reports on the same locus only extend the last
								// fixation's stop, so each dwell appears once in the sequence.
								if (fixations.Last().id != currentFixation.id)
								{
										fixations.Add(currentFixation);
										if (fixations.Count >= minFixationsInCommand)
										{
												string stringCommand = getStringCommand(fixations);
												if (dictionary == null)
												{
														command = stringCommand;
												}
												else
												{
														foreach (string dictCommand in dictionary)
														{
																// ALG 2 Sequential
																if (algorithm == 2)
																{
																		// The entry must end on the latest locus and occur
																		// in order within the sequence, with gaps allowed;
																		// the freshest match wins.
																		if (dictCommand.Last() == stringCommand.Last() && isSubSequence(dictCommand, stringCommand))
																		{
																				long fresh = getFreshness(fixations, dictCommand);
																				if (highestFreshness < fresh)
																				{
																						highestFreshness = fresh;
																						command = dictCommand;
																				}
																		}
																}
																// ALG 1 Orderless
																if (algorithm == 1)
																{
																		// A contiguous match ending on the latest locus;
																		// when several entries match, the last matching
																		// entry wins.
																		if (dictCommand.Last() == stringCommand.Last() && stringCommand.Contains(dictCommand))
																		{
																				command = dictCommand;
																		}
																}
														}
												}
										}
								}
								else {
										fixations.Last().stop = currentFixation.stop;
								}
						}
				}
				if (command != "")
				{
						EyeCommand eyeCommand = new EyeCommand();
						eyeCommand.id = command;
						eyeCommand.start = fixations.First().start;
						eyeCommand.stop = fixations.Last().stop;
						// Clearing makes the next command start from an empty sequence.
						fixations.Clear();
						return eyeCommand;
				}
				return null;
		}
		/// <summary>
		/// Greedy in-order match; for example, "14" in "3124" returns true.
		/// </summary>
		public bool isSubSequence(string subsequence, string sequence)
		{
			int subLength = subsequence.Length;
			int seqLength = sequence.Length;
			int subPtr = 0;
			for (int seqPtr = 0; seqPtr < seqLength && subPtr < subLength; ++seqPtr)
				if (subsequence[subPtr] == sequence[seqPtr])
					++subPtr;
			return subPtr == subLength;
		}
		public string getStringCommand(List<Fixation> fixations)
		{
				string sequence = "";
				foreach (Fixation fix in fixations)
				{
						// Loci 3, 1, 4 give "314".
						sequence += fix.id;
				}
				return sequence;
		}

		/// <summary>
		/// Pairs command characters, last first, with fixations from the newest back and sums the
		/// matched stop times, so matches on recent fixations score higher; for example, ids
		/// [1,2,1,4] with stops [100,200,300,400] and command "14" give 400+300=700.
		/// </summary>
		public long getFreshness(List<Fixation> fixations, string command)
		{
			long value = 0;
			// get youngest id in command
			int ptrFix = fixations.Count - 1;
			for (int ptrCom = command.Length - 1; ptrCom >= 0; --ptrCom)
			{
				while (ptrFix > 0 && fixations.ElementAt(ptrFix).id.ToString() != command.ElementAt(ptrCom).ToString())
				{
					--ptrFix;
				}
				value += fixations.ElementAt(ptrFix).stop;
				--ptrFix;
			}
			return value;
		}
	}
}
