/// <summary>
/// Puts a single objective label in the top-left battle tray, with the text chosen by context mode.
/// Fleet raids show a generic enemy-fleet goal past sector 0, and at sector 0 they name the
/// defending fleet's owner. Planet raids use the generic goal, base raids name the host, and
/// advanced battles or rifts ask to defend pylons. Any other mode adds no objective.
/// </summary>
public class UIBattleObjectives
{
		private Tray _tray;

		public UIBattleObjectives()
		{
				_tray = new Tray(UnityEngine.GameObject.Find("topLeft/trayBattleObjective"), null);
				
				if(Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.FLEETRAID)
				{
						if(Game.CONTROLLER.contextBattle.sector > 0)
						{
								addObjective ( Stringuistics.get("UIBattleObjectives","destroy_enemy_fleet") );		
						}
						else
						{
								// The owner is read from the defending fleet row's paradigm
								// object, taken as a User.
								string ownerName = (Game.CONTROLLER.contextBattle.defenseFleet.rowSet.paradigmObject as User).name;
								addObjective ( Stringuistics.get("UIBattleObjectives","destroy_player_fleet",ownerName) );		
						}
				}
				else if(Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.PLANETRAID)
				{
						addObjective ( Stringuistics.get("UIBattleObjectives","destroy_enemy_fleet") );		
				}
				else if(Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.BASERAID)
				{
						string ownerName = Game.CONTROLLER.contextBattle.host.name;
						addObjective ( Stringuistics.get("UIBattleObjectives","destroy_player_base",ownerName) );
				}
				else if(Game.CONTROLLER.context.mode == Context.CONTEXT_MODE.ADVANCED_BATTLE 
						|| Game.CONTROLLER.context is ContextRift)
				{
						addObjective ( Stringuistics.get("UIBattleObjectives","defend_pylons") );
				}
		}

		public void addObjective( string text )
		{
				_tray.addChicklet( new ObjectiveChicklet( _tray, text ) );
		}

		private class ObjectiveChicklet : Chicklet
		{
				private UILabel _text;

				public ObjectiveChicklet( Tray t, string objectiveText ) : base("chickletScreenBattleObjective", t)
				{
						_text = _visual.transform.Find("textBattleObjective").GetComponent<UILabel>();
						_text.text = objectiveText;
				}
		}
}
