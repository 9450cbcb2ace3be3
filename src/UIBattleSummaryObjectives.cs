/// <summary>
/// Fills the summary screen's objective tray with one chicklet marked achieved, which shows its Yes
/// state object and hides its No one. fillObjectives passes true unconditionally.
/// </summary>
public class UIBattleSummaryObjectives
{
		private Tray _tray;

		public UIBattleSummaryObjectives ()
		{
				_tray = new Tray(UnityEngine.GameObject.Find("top/objective/trayObjective"), null);

				fillObjectives();
		}

		private void fillObjectives()
		{
				_tray.addChicklet( new ChickletSummaryObjective(_tray, true) );
		}

		public class ChickletSummaryObjective : Chicklet
		{
				public ChickletSummaryObjective( Tray t, bool achieved ) : base("chickletBattleSummaryObjective", t)
				{
						_visual.transform.Find("objectiveState/Yes").gameObject.SetActive( achieved );
						_visual.transform.Find("objectiveState/No").gameObject.SetActive( !achieved );
				}
		}
}
