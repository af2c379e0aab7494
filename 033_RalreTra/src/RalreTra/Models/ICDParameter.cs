using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using ValvaRex.Validation;

namespace RalreTra.Models
{
	/// <summary>
	/// Capture settings of the image capture device as the lab web API sends them (api/ICD/*):
	/// the test capture values for client and staff, and the manual focus heights of the live and
	/// test captures. The heights are held as a JSON integer array, e.g. "[1200,1400]". The service
	/// sends it back with its field errors filled in.
	/// </summary>
	public class ICDParameter : BaseValidate
	{
		public int Id { get; set; }
		public int? AnimalTypeId { get; set; }

		public int ClientTestWaitBeforeInitialSec { get; set; }
		public int ClientTestWaitAfterMoveSec { get; set; }
		public int ClientTestIlluminationValue { get; set; }
		public bool ClientTestCameraExposureAuto { get; set; }
		public int? ClientTestCameraExposureValue { get; set; }
		public int ClientTestUEyeWellSearchExposure { get; set; }
		public string ClientTestManualFocusHeights { get; set; }
		public string ClientLiveManualFocusHeights { get; set; }

		public int StaffTestWaitBeforeInitialSec { get; set; }
		public int StaffTestWaitAfterMoveSec { get; set; }
		public int StaffTestIlluminationValue { get; set; }
		public bool StaffTestCameraExposureAuto { get; set; }
		public int? StaffTestCameraExposureValue { get; set; }
		public int StaffTestUEyeWellSearchExposure { get; set; }
		public string StaffTestManualFocusHeights { get; set; }
		public string StaffLiveManualFocusHeights { get; set; }

		public List<int> ClientTestManualFocusHeightsList() { return HeightList(ClientTestManualFocusHeights); }
		public List<int> StaffTestManualFocusHeightsList() { return HeightList(StaffTestManualFocusHeights); }

		public IEnumerable<IntegerValue> ClientTestManualFocusHeightsIntegerValueList() { return ValueList(ClientTestManualFocusHeights); }
		public IEnumerable<IntegerValue> ClientLiveManualFocusHeightsIntegerValueList() { return ValueList(ClientLiveManualFocusHeights); }
		public IEnumerable<IntegerValue> StaffTestManualFocusHeightsIntegerValueList() { return ValueList(StaffTestManualFocusHeights); }
		public IEnumerable<IntegerValue> StaffLiveManualFocusHeightsIntegerValueList() { return ValueList(StaffLiveManualFocusHeights); }

		/// <summary>
		/// Blank text gives an empty list.
		/// </summary>
		private static List<int> HeightList(string heights)
		{
			if (string.IsNullOrWhiteSpace(heights))
			{
				return new List<int>();
			}
			return JsonConvert.DeserializeObject<List<int>>(heights);
		}

		private static IEnumerable<IntegerValue> ValueList(string heights)
		{
			return HeightList(heights).Select(v => new IntegerValue(v)).ToList();
		}
	}
}
