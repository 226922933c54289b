using System;
using System.Collections.Generic;
using System.Linq;
using ELREVEX.Model.Gps;
using ELREVEX.Infrastructure;
using ELREVEX.Infrastructure.Export;
using ELREVEX.Infrastructure.ExtensionMethods;
using ELREVEX.Infrastructure.VO;

namespace ELREVEX.Model.Export.Survey
	{
	/// <summary>
	/// FieldAdjuster provides a harness to perform necessary field (mag sensor value) adjustments within the Model
	/// for use by display or exporting functions.  The goal is to perform these functions once and output values that are
	/// displayed or stored into exports/archive files so that external tools do not have to perform these corrections.
	/// exported.
	/// </summary>
	public class FieldAdjuster
		{
		public SurveyExportOptions Options { get; }

		public IMag Mag { get; }

		public List<MagReadingVO> MagReadings { get; }

		public GpsReadingList GpsReadings { get; }

		public SurveyLineLeveler SurveyLineLeveler { get; set; }

		public FieldAdjuster(SurveyExportOptions options, IMag mag, List<MagReadingVO> magReadings, GpsReadingList gpsReadings)
		{
			Options = options;
			Mag = mag;
			MagReadings = magReadings;
			GpsReadings = gpsReadings;

			CollectSurveyLineStats();
		}

		/// <summary>
		/// Instance form of the heading bias: takes the fish bearing at the reading time from the
		/// GPS track and the line bearing, tolerance and biases from the export options.
		/// </summary>
		public double CalculateHeadingBias(DateTime readingTime)
		{
			return CalculateHeadingBias(GpsReadings.CalculateFishBearing(readingTime), Options.LineBearing, Options.HeadingTolerance, Options.LineHeadingBias, Options.TieHeadingBias);
		}

		/// <summary>
		/// Calculates a mag variation biased by orientation of the survey line.  Essentially, if we're heading down a
		/// survey line in one direction, the field reading will be slightly different than it would heading in the opposite
		/// direction.  The heading bias is by definition a correction to be added to the field reading in order to see past
		/// that variation.  This routine calculates the correction that should be applied in the current situation (heading
		/// and survey line orientation)
		/// </summary>
		public static double CalculateHeadingBias(double fishHeading, double lineBearing, double headingTolerance,
			double lineHeadingBias, double tieHeadingBias)
		{
			// If the fish is heading along the line in the appointed direction (within a tolerance), then return the positive bias
			// This indicates that we are heading along the line along the nominal direction
			double diff = Math.Abs(fishHeading - lineBearing);
			// Headings wrap at 360, so a difference near 360 also means "along the line". With
			// tolerance 10, a line bearing of 355 and a heading of 3 give diff 352, which is at
			// least 350, so the line bias applies.
			if ((diff <= headingTolerance) || (diff >= (360 - headingTolerance)))
				{
				return lineHeadingBias;
				}

			// If the fish is going opposite to the line (180 off +/- headingTolerance), then the bias is negative
			else if ((diff <= (180 + headingTolerance)) && (diff >= (180 - headingTolerance)))
				{
				// Heading the opposite way along the line uses the same magnitude with the sign
				// flipped. With line bearing 90 and heading 275, diff is 185, which falls inside
				// 170..190.
				return -lineHeadingBias;
				}

			// One more case- if we're perpendicular to the line (90 degrees) then we are heading into or out of a tie and
			//  the tieHeadingBias should apply.  If the tie is orienting east, the fish should be north of the tie.  If it is
			// orienting north, then the fish should be west of the tie.  Likewise if the fish is on the east or south side of the tie
			// then the tieHeadingBias will be negative.
			else if ((diff <= (90 + headingTolerance)) && (diff >= (90 - headingTolerance)))
				{
				// The sign of the raw difference picks the side of the tie. With line bearing 0
				// and heading 90 the bias is +tieHeadingBias. With line bearing 90 and heading 0
				// it is -tieHeadingBias.
				return tieHeadingBias * MathEx.SafeSign(fishHeading - lineBearing);
				}

			else if ((diff <= (270 + headingTolerance)) && (diff >= (270 - headingTolerance)))
				{
				// A diff near 270 is the wrapped form of a diff near 90, so the sign is inverted
				// to match. With line bearing 0 and heading 270 the result is -tieHeadingBias, the
				// same as for a heading of -90.
				return tieHeadingBias * MathEx.SafeSign(fishHeading - lineBearing) * -1;
				}

			// If the fish is off in a random direction, then the bias is 0.0
			else
				{
				// This also covers a tolerance of 45 or more, where the bands overlap and the
				// earlier branches win.
				return 0.0;
				}
			}

		/// <summary>
		/// This returns only the levelling term, with no base station or heading correction. It is
		/// 0 unless levelling stats exist, readings are filtered by survey line and the mag is a
		/// pod array.
		/// </summary>
		public double GetMagLineLevellingCorrection(MagReadingVO mr, int slotId)
		{
			if ((SurveyLineLeveler == null) || (Options.ReadingFilter != ReadingFilter.LinesOnly) || (Mag.Structure.MagType != MagType.PodArray))
				{
				return 0.0;
				}

			MagSensorReadingVO sensorReading = mr.GetMag(slotId);
			if (!sensorReading.Ok)
				{
				return 0.0;
				}

			double correction = 0.0;
			// The first line whose time span holds the reading is used. A reading outside every
			// line gets no levelling correction.
			SurveyLineStats lineStats = SurveyLineLeveler.FirstOrDefault(sls => sls.Line.Contains(mr.ReadingTime));
			if (lineStats != null)
				{
				correction = CalcMagLineCorrection(lineStats, sensorReading);
				}

			return correction;
			}

		/// <summary>
		/// Returns NaN for slot -1 or a non-Ok sensor reading. The column formatter writes NaN as
		/// "*".
		/// </summary>
		public double AdjustForSlot(MagReadingVO mr, int slotId)
		{
			double adj = Double.NaN;

			// A slot id of -1 means the column is not tied to a sensor slot, so there is no field
			// to adjust.
			if (slotId == -1)
			{
				return adj;
			}

			MagSensorReadingVO sensorReading = mr.GetMag(slotId);
			if (!sensorReading.Ok)
				{
				return adj;
				}

			// Subtract the offset to adjust, and apply baseStation correction if requested
			// NOTE- the order is important, so understand the array based operation if you are making changes
			// MagLevel correction must be added last
			adj = sensorReading.Field
				+ (Options.ApplyBaseStationCorrection ? -(mr.BaseStationCorrection) : 0.0)
				+ (Options.IsHeadingBiasWanted ? CalculateHeadingBias(mr.ReadingTime) : 0.0);

			// SurveyLineStats
			if ((SurveyLineLeveler == null) || (Options.ReadingFilter != ReadingFilter.LinesOnly))
				{
				// Levelling stats only apply when readings were filtered by survey line, so other
				// exports stop after the base station and heading terms.
				return adj;
				}

			if (Options.IsMagLineLevellingWanted && (Mag.Structure.MagType == MagType.PodArray))
				{
				SurveyLineStats lineStats = SurveyLineLeveler.FirstOrDefault(sls => sls.Line.Contains(mr.ReadingTime));
				if (lineStats != null)
					{
					// Here the check is IsMagLineLevellingWanted. GetMagLineLevellingCorrection
					// relies instead on SurveyLineLeveler being non-null, and
					// CollectSurveyLineStats only creates it when levelling is wanted.
					adj += CalcMagLineCorrection(lineStats, sensorReading);
					}
				}

			return adj;
			}

		private static double CalcMagLineCorrection(SurveyLineStats lineStats, MagSensorReadingVO sensorReading)
		{
			// Shifts the slot onto the line's overall mean. With a line mean of 50010 and a slot
			// mean of 50004 the correction is +6.
			return lineStats.Mean - lineStats.GetMagLineMean(sensorReading.SlotId);
		}

		/// <summary>
		/// Takes an individual field reading and applies correction factors specified in the ExportOptions object.
		/// </summary>
		/// <param name="fld">The raw field value</param>
		/// <param name="mr">The associated MagReadingVO from which the raw reading was taken</param>
		public double Adjust(double fld, MagReadingVO mr)
		{
			if (Double.IsNaN(fld))
				{
				return fld;
				}

			if (Options.IsBaseStationCorrectionWanted)
				{
				fld += -mr.BaseStationCorrection;
				}

			if (Options.IsHeadingBiasWanted)
				{
				fld += CalculateHeadingBias(mr.ReadingTime);
				}

			return fld;
			}

		/// <summary>
		/// Adjusts fld (the result of a derived mag sensor value) iff necessary, so that alignment is compensated for.
		/// Derived mag sensor values are calculated from fields that have already been compensated (base station correction, mag leveling).
		/// </summary>
		/// <param name="fld">The base value of the derived sensor reading</param>
		public double AdjustDerived(double fld, DateTime readingTime)
		{
			if (Double.IsNaN(fld))
				{
				return fld;
				}

			if (Options.IsHeadingBiasWanted)
				{
				fld += CalculateHeadingBias(readingTime);
				}

			return fld;
			}

		/// <summary>
		/// This runs from the constructor, so the levelling stats exist before any reading is
		/// adjusted. It leaves SurveyLineLeveler null when levelling is off or the mag is not a pod
		/// array.
		/// </summary>
		public void CollectSurveyLineStats()
		{
			if (!Options.IsMagLineLevellingWanted || (Mag.Structure.MagType != MagType.PodArray))
				{
				return;
				}

			SurveyLineLeveler = new SurveyLineLeveler(this);
			SurveyLineLeveler.CollectSurveyLineStats();
		}
	}
	}
