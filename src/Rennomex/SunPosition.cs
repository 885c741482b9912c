/*
 * Computes the sun's azimuth and altitude, in radians, for a moment and a latitude and longitude
 * given in degrees. A day count gives sidereal time and the sun's ecliptic position, which become
 * right ascension, declination, hour angle and finally horizon coordinates. CorrectAngle wraps
 * angles into one turn.
 */
using System;

namespace Rennomex
{
	public static class SunPosition {
		
		
		const double Deg2Rad = Math.PI / 180.0;
		const double Rad2Deg = 180.0 / Math.PI;

		
		public static void CalculateSunPosition(DateTime dateTime, double latitude, double longitude, out double outAzimuth, out double outAltitude) {
			
			// ToUniversalTime treats a DateTime of Unspecified kind as local time.
			dateTime = dateTime.ToUniversalTime ();

			
			double n = 367 * dateTime.Year - (int)(7.0 / 4 * (dateTime.Year + (int)((dateTime.Month + 9) / 12.0))) + (int)(275 * dateTime.Month / 9.0) + dateTime.Day - 730531.5;
			double julianCenturies = n / 36525.0;

			
			double sideralTimeHours = 6.6974 + 2400.0513 * julianCenturies;
			
			double sideralTimeUT = sideralTimeHours + (366.2422 / 365.2422) * dateTime.TimeOfDay.TotalHours;
			
			double siderealTimeAtGreenwitch = sideralTimeUT * 15 + longitude;

			
			// The date-only count serves the sidereal base above; the day fraction is added only
			// for the solar terms below.
			n = n + dateTime.TimeOfDay.TotalHours / 24.0;
			julianCenturies = n / 36525.0;

			
			double meanLongitude = CorrectAngle (Deg2Rad * (280.466 + 36000.77 * julianCenturies));
			double meanAnomaly = CorrectAngle (Deg2Rad * (357.529 + 35999.05 * julianCenturies));
			double equationOfCenter = Deg2Rad * ((1.915 - 0.005 * julianCenturies) * Math.Sin (meanAnomaly) + 0.02 * Math.Sin (2 * meanAnomaly));
			
			double elipticalLongitude = CorrectAngle (meanLongitude + equationOfCenter);
			
			double obliquity = (23.439 - 0.013 * julianCenturies) * Deg2Rad;
			
			double rightAscension = Math.Atan2 (Math.Cos (obliquity) * Math.Sin (elipticalLongitude), Math.Cos (elipticalLongitude));
			
			double declination = Math.Asin (Math.Sin (elipticalLongitude) * Math.Sin (obliquity));

			
			double hourAngle = CorrectAngle (siderealTimeAtGreenwitch * Deg2Rad) - rightAscension;
			// With CorrectAngle in 0 to 2π and right ascension in −π to π, one subtraction of 2π
			// keeps the hour angle within −π to π.
			if (hourAngle > Math.PI) {
				hourAngle -= 2 * Math.PI;
			}

			
			double altitude = Math.Asin (Math.Sin (latitude * Deg2Rad) * Math.Sin (declination) + Math.Cos (latitude * Deg2Rad) * Math.Cos (declination) * Math.Cos (hourAngle));

			
			double a = - Math.Sin (hourAngle);
			double b = Math.Tan (declination) * Math.Cos (latitude * Deg2Rad) - Math.Sin (latitude * Deg2Rad) * Math.Cos (hourAngle);
			double azimuth = Math.Atan (a/ b);
			// Atan alone covers only −π/2 to π/2, and these shifts put the azimuth in 0 to 2π; for
			// example a = −1 and b = 1 gives −π/4 + 2π = 7π/4.
			if (b < 0.0) {
				azimuth += Math.PI;
			} else if (a < 0.0) {
				azimuth += 2 * Math.PI;
			}

			outAltitude = altitude;
			outAzimuth = azimuth;
		}

		/// <summary>
		/// Example: −π/2 becomes 3π/2 and 5π becomes π, while 0 and 2π are returned unchanged.
		/// </summary>
		static double CorrectAngle(double angleInRadians) {
			if (angleInRadians < 0) {
				return 2 * Math.PI - (Math.Abs (angleInRadians) % (2 * Math.PI));
			} else if (angleInRadians > 2 * Math.PI) {
				return angleInRadians % (2 * Math.PI);
			}

			return angleInRadians;
		}
	}
}
