/// <summary>
/// Shows the daily login reward when today's is unclaimed and the Christmas sector has a star.
/// </summary>
public class DailyRewardInvoker : IModule {
	public DailyRewardInvoker()
	{
		if (!Game.ME.hasClaimedDailyRewardToday() && Game.ME.sectorStars (SectorKeys.Christmas) >= 1) {
			Game.CONTROLLER.modalLauncher.dailyLoginReward ();	
		}
	}

	public void start()
	{
	}

	public void dispose()
	{
	}
}
