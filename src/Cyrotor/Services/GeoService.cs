/*
 * Keeps the device's latest GPS fix in static fields that other code reads; Logger, for one,
 * stamps each entry with CurrentPosition. Initialize takes one fix with a 10-second limit, then
 * hooks the two event handlers and starts listening. From then on the handlers overwrite
 * CurrentPosition, MostRecentPositionText and MostRecentError. Pause and Resume remove and re-add
 * the same handlers around the listener, and CalculateDistance is a separate great-circle helper.
 */
using System;

using Xamarin.Forms;

using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;

namespace Cyrotor.Services
{
  public static class GeoService
  {
    public static string MostRecentPositionText;
    public static string MostRecentError;
    /// <summary>
    /// Set to 1 in Initialize and raised by one per PositionChanged event, so the first update is
    /// shown with the prefix "2-&gt;".
    /// </summary>
    public static Int32 PositionUpdatedCount;
    public static Position CurrentPosition;


    /// <summary>
    /// Being async void, callers cannot await it and it returns at the first await, so
    /// CurrentPosition may still be null right after the call; every step catches and logs its own
    /// exceptions.
    /// </summary>
    public static async void Initialize()
    {

      PositionUpdatedCount = 1;
      MostRecentPositionText = "unknown";

      CurrentPosition = null;
      IGeolocator geoLocator = CrossGeolocator.Current;
      try
      {
        // Waits at most 10 seconds for the first fix; a missed fix is logged and listening still
        // starts below.
        TimeSpan maxTime = new TimeSpan(0, 0, 0, 10);
        try
        {
          CurrentPosition = await geoLocator.GetPositionAsync(maxTime);
        }
        catch (Exception ex)
        {
          MostRecentError = "Geolocation GetPositionAsync in GeoLocationServicesInit " + ex.Message;
          Logger.LogError(MostRecentError);
        }
        if (CurrentPosition != null)
        {
          MostRecentPositionText = string.Format("{0} Lat: {1} Long: {2}",
                          CurrentPosition.Timestamp, CurrentPosition.Latitude, CurrentPosition.Longitude);
        }
        geoLocator.PositionChanged += CrossGeolocator_Current_PositionChanged;
        geoLocator.PositionError += CrossGeolocator_Current_PositionError;

        if (!geoLocator.IsListening)
        {
          // Updates are requested every minute with a minimum distance of 0, so they come on time
          // alone, not on movement.
          TimeSpan interval = new TimeSpan(0, 1, 0);
          await geoLocator.StartListeningAsync(interval, 0);
        }
       }
      catch (Exception ex)
      {
        MostRecentError = "Geolocation StartListeningAsync in GeoLocationServicesInit " + ex.Message;
        Logger.LogError(MostRecentError);
      }
    }

    public static async void Pause()
    {
      try
      {
        IGeolocator geoLocator = CrossGeolocator.Current;
        await geoLocator.StopListeningAsync();
        geoLocator.PositionChanged -= CrossGeolocator_Current_PositionChanged;
        geoLocator.PositionError -= CrossGeolocator_Current_PositionError;
      }
      catch (Exception ex)
      {
        MostRecentError = string.Format("Time: {0}  Error reported by GeoService.Pause ", DateTime.Now) + ex.Message;
        Logger.LogError(MostRecentError);
      }
    }

    /// <summary>
    /// Re-adds the handlers Pause removed; the += calls are not guarded, so a Resume not preceded
    /// by Pause leaves each handler subscribed twice, and PositionUpdatedCount then rises by two
    /// per update.
    /// </summary>
    public static async void Resume()
    {
      try
      {
        IGeolocator geoLocator = CrossGeolocator.Current;


        geoLocator.PositionChanged += CrossGeolocator_Current_PositionChanged;
        geoLocator.PositionError += CrossGeolocator_Current_PositionError;

        if (!geoLocator.IsListening)
        {
          TimeSpan interval = new TimeSpan(0, 1, 0);
          await geoLocator.StartListeningAsync(interval, 0);
        }
      }
      catch (Exception ex)
      {
        MostRecentError = string.Format("Time: {0}  Error reported by GeoService.Resume ", DateTime.Now) + ex.Message;
        Logger.LogError(MostRecentError);
      }
    }

    /// <summary>
    /// Only the error text is kept; CurrentPosition keeps its last value and nothing is logged.
    /// </summary>
    static private void CrossGeolocator_Current_PositionError(object sender, PositionErrorEventArgs e)
    {
      MostRecentError = string.Format("Time: {0}  Location error: ", DateTime.Now) + e.Error.ToString();
    }

    static private void CrossGeolocator_Current_PositionChanged(object sender, PositionEventArgs e)
    {
      PositionUpdatedCount++;

      string s = PositionUpdatedCount.ToString() + "->";
      CurrentPosition = e.Position;
      if (CurrentPosition != null)
      {
        MostRecentPositionText = s + string.Format("Time: {0} Lat: {1} Long: {2}",
                        CurrentPosition.Timestamp, CurrentPosition.Latitude, CurrentPosition.Longitude);
      }
    }

    /// <summary>
    /// Distance between two points given in degrees, in statute miles unless unit is 'K' for
    /// kilometres or 'N' for nautical miles; any other char gives miles.
    /// </summary>
    public static double CalculateDistance(double lat1, double lon1, double lat2, double lon2, char unit)
    {
      double theta = lon1 - lon2;
      // Spherical law of cosines: the cosine of the central angle between the points.
      double dist = Math.Sin(Deg2Rad(lat1)) * Math.Sin(Deg2Rad(lat2)) + Math.Cos(Deg2Rad(lat1)) * Math.Cos(Deg2Rad(lat2)) * Math.Cos(Deg2Rad(theta));
      // Rounding can push the cosine a little above 1 for points that are the same or very close,
      // so it is held at 1, where Acos gives 0 rather than NaN.
      dist = Math.Acos(Math.Min(dist, 1.0));
      dist = Rad2Deg(dist);
      // Degrees of arc times 60 give minutes of arc, and 1.1515 turns those into statute miles;
      // e.g. two equator points 1 degree of longitude apart give 1 * 60 * 1.1515 = 69.09 miles,
      // 111.19 with 'K', 60.0 with 'N'.
      dist = dist * 60 * 1.1515; //  ( * .8684 for nmiles)
      if (unit == 'K')
      {
        dist = dist * 1.609344;
      }
      else if (unit == 'N')
      {
        dist = dist * 0.8684;
      }
      return (dist);
    }

    private static double Deg2Rad(double deg)
    {
      return (deg * Math.PI / 180.0);
    }

    private static double Rad2Deg(double rad)
    {
      return (rad / Math.PI * 180.0);
    }

  }
}
