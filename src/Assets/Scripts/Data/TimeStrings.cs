using System;

/// <summary>
/// Times as the client shows them: clock times and how long ago something happened, with the
/// localised unit words read from the StringDB.
/// </summary>
public static class TimeStrings {

  private const int MinutesId = 480;

  private const int HoursId = 481;

  private const int DaysId = 482;

  // "[TIME] ago"
  private const int AgoId = 483;

  private static string minutes = "min";

  private static string hours = "h";

  private static string days = "d";

  private static string ago = "[TIME]";

  public static void Initialize() {
    minutes = StringDB.Get(MinutesId);
    hours = StringDB.Get(HoursId);
    days = StringDB.Get(DaysId);
    ago = StringDB.Get(AgoId);
  }

  /// <summary>
  /// Returns the seconds as a clock time, "m:ss", or "h:mm:ss" from an hour on.
  /// </summary>
  public static string AsClockTime(int seconds) {
    if(seconds >= 3600) {
      return string.Format("{0}:{1:D2}:{2:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60);
    }
    return string.Format("{0}:{1:D2}", seconds / 60, seconds % 60);
  }

  /// <summary>
  /// Returns how long ago the Java timestamp (milliseconds since 1970, or seconds if inSeconds)
  /// was, in whole minutes, hours or days.
  /// </summary>
  public static string FromJavaTimestamp(long timestamp, bool inSeconds) {
    DateTime time = DateTime.UtcNow;
    GeneralHelper.DateTimeFromJavaTimestamp(ref time, inSeconds ? timestamp * 1000 : timestamp);
    TimeSpan span = DateTime.UtcNow - time;
    string text;
    if(span.TotalHours < 1.0) {
      text = Math.Max(0, (int)span.TotalMinutes) + " " + minutes;
    } else if(span.TotalDays < 1.0) {
      text = (int)span.TotalHours + " " + hours;
    } else {
      text = (int)span.TotalDays + " " + days;
    }
    return ago.Replace("[TIME]", text);
  }

}
