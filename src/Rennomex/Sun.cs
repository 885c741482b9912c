using System;
using UnityEngine;

namespace Rennomex
{
	/// <summary>
	/// Turns the sun's light to the sun's altitude and azimuth at its latitude and longitude, for
	/// TimeManager's clock or, after SetTime, for a held time of today.
	/// </summary>
	public class Sun : MonoBehaviour {

		public float latitude = 58.38f;
		public float longitude = 26.72f;

		private TimeManager _timeManager;
		private bool _timeHeld;
		private DateTime _heldTime;

		void Start() {
			_timeManager = FindObjectOfType<TimeManager>();
		}

		void Update() {
			double azimuth, altitude;
			DateTime time = _timeHeld ? _heldTime : _timeManager.GetTime();
			SunPosition.CalculateSunPosition(time, latitude, longitude, out azimuth, out altitude);
			transform.rotation = Quaternion.Euler((float)(altitude * Mathf.Rad2Deg), (float)(azimuth * Mathf.Rad2Deg), 0);
		}

		public void StartTime() {
			_timeHeld = false;
		}

		public void SetTime(int hours, int minutes) {
			_heldTime = DateTime.Today.AddHours(hours).AddMinutes(minutes);
			_timeHeld = true;
		}
	}
}
