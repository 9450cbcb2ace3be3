/// <summary>
/// Claims nanobots on construction when the first nanobots row shows any wins, losses or ships,
/// then shows the server's reply in the attack-notice modal.
/// </summary>
public class NanobotClaimer
{
	public NanobotClaimer()
	{
		ParadigmRow bots = Game.ME["nanobots"].first();

		if (bots != null)
		{
			if (bots.getInt("wins") > 0 || bots.getInt("losses") > 0 || bots.getInt("ships") > 0)
			{
                doClaim();
			}
		}
	}

    private void doClaim()
    {
        Game.CONTROLLER.server.NanobotsClaim(gotBots);
    }
	
	private void gotBots(ServerRequest s)
	{
		Game.CONTROLLER.modalLauncher.attackNoticeBots(s);
	}
}
