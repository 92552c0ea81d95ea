/*
 * Reads the session config JSON: mode, last login time, the review flag, an optional current
 * season and an optional list of popup URLs. Construction also pushes server_time into the shared
 * ServerTime singleton. GetServerTime and SynchronizeServerTime go through that same instance, so
 * every Conf reads and adjusts one common clock.
 */
using Jalsato.Ville;
using Jalsato.Ville.LitJson;
using System.Collections.Generic;

namespace Jalsato.Service.Susanoo.UserData {
public class Conf {
	public string mode { get; private set; }
	public long lastLoginTime { get; private set; }
  private ServerTime serverTime;

  public bool review;
  public CurrentSeason current_season;
  public List<string> popupUrl = new List<string>();

	public Conf(JsonData data)
	{
		mode = (string)data["mode"];
		lastLoginTime = (long)data["last_login_time"];
		// Setting the time here is a side effect on the global instance, so building another Conf
		// resets the clock to that payload's server_time.
		serverTime = ServerTime.Instance;
		serverTime.SetTime((long)data["server_time"]);

    review = (bool)data["review"];

    // current_season stays null when the key is absent, so callers must check it before use.
    if (data["current_season"] != null) {
      this.current_season = CurrentSeason.Load(data["current_season"]);
    }

    // popupUrl starts empty and stays empty when the key is absent; entries are appended in JSON
    // order.
    if (data["popup_url"] != null) {
      for (int i = 0; i < data["popup_url"].Count; ++i) {
        var popup_url_i = data["popup_url"][i];
        popupUrl.Add((string)popup_url_i);
      }
    }
  }

  public long GetServerTime()
  {
    return serverTime.Now;
  }

  public void SynchronizeServerTime(long time)
  {
    serverTime.SynchronizeServerTime(time);
  }

  public class CurrentSeason
  {
    /// <summary>
    /// The raw status int is cast straight to this enum, so values other than 0 and 100 are kept as
    /// unnamed enum values.
    /// </summary>
    public enum Status {
      Standby = 0,
      Active = 100,
    }

    public uint id { get; private set; }
    public Status status { get; private set; }
    public long opened_at { get; private set; }
    public long closed_at { get; private set; }
    public long mtime { get; private set; }
    public uint top_master_union_league_id { get; private set;}

    public CurrentSeason(
        uint id,
        int status,
        long opened_at,
        long closed_at,
        long mtime,
        uint top_master_union_league_id){
      this.id = id;
      this.status = (Status)status;
      this.opened_at = opened_at;
      this.closed_at = closed_at;
      this.mtime = mtime;
      this.top_master_union_league_id = top_master_union_league_id;
    }

    public static CurrentSeason Load(JsonData data) {
      // Without an explicit top league id, the season falls back to the highest league id from
      // MasterUnionLeague.
      uint top_master_union_league_id = data["top_master_union_league_id"] != null ?
            (uint)data["top_master_union_league_id"] : MasterUnionLeague.GetHighestLeagueId();
      return new CurrentSeason(
          (uint)data["id"],
          (int)data["status"],
          (long)data["opened_at"],
          (long)data["closed_at"],
          (long)data["mitme"],
          top_master_union_league_id);
    }

    /// <summary>
    /// A Standby status (0) is read as the season collecting its results.
    /// </summary>
    public bool IsCollectingResult() {
      return this.status == Status.Standby;
    }
  }
}

} // namespace Jalsato.Service.Susanoo.UserData
