/*
 * Shows one alliance in a modal with three panels: alliance info, a member list, and a member
 * profile. The constructor builds the visual and sends a server request. Its callback stores the
 * alliance row, the ranked member list and the module counts, then calls fill. On its first run
 * fill binds every UI element and registers the tabs; on every run it redraws only the panel named
 * by _curTab. Member chicklets write the shared selection fields, which decide the member action
 * buttons and whose profile is shown. Actions go to the server, report the result code, and member
 * actions re-fetch the alliance so fill redraws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

	public class ModalAllianceManageNew : Modal 
	{
	
		/// <summary>
		/// Id of the alliance shown; the constructor replaces -1 with the player's own alliance id.
		/// </summary>
		private int _allianceId;
		/// <summary>
		/// Member capacity read from the level_functions table; shown as the second number of the
		/// member count.
		/// </summary>
		private int _allianceSize;
		/// <summary>
		/// Optional callback run after a successful join or leave, just before the modal closes.
		/// </summary>
		private Action _modalAllianceClose;
		/// <summary>
		/// When true, every join, leave and management control stays hidden and the alliance is
		/// loaded through the preview request.
		/// </summary>
		private bool _viewMode;

		private Alliance _alliance;
		private ParadigmRow _allianceInfo;
		/// <summary>
		/// Member row whose rank drives the action buttons and the profile ribbon; it is reset to
		/// _meAsMember whenever the selection is cleared.
		/// </summary>
		private ParadigmRow _selectedMember;
		/// <summary>
		/// User whose profile, friend button and server actions are targeted; it starts as the
		/// player.
		/// </summary>
		private User _selectedUser;
		/// <summary>
		/// The chicklet currently highlighted in the member list; a new selection clears its
		/// highlight, so at most one is selected.
		/// </summary>
		private ChickletMember _prevSelected;
		/// <summary>
		/// The player's own member row; only getMyAllianceInfoCallback sets it, so it stays null
		/// while alliances are only previewed.
		/// </summary>
		private ParadigmRow _meAsMember;
		private bool _isLeader;
		private bool _isOfficer;

		private GameObject _infoTab;
		private GameObject _membersTab;
		private GameObject _personalTab;

		private GameObject _buttonJoin;
		private GameObject _buttonLeave;
		private GameObject _buttonChange;
		private GameObject _buttonEditMessage;
		private GameObject _buttonEditName;
		private UILabel _textAllianceName;
		private UILabel _textMemberCount;
		private UILabel _textAllianceFP;
		private UILabel _textAlliancePrivacy;
		private UILabel _textAllianceMessageBody;
		private UILabel _textAllianceMinFP;

		private TrayAllianceServices _trayAllianceServices;
		private TrayMembers _trayMembers;

		private UIGrid _buttonsTray;
		private GameObject _buttonKick;
		private GameObject _buttonPromote;
		private GameObject _buttonDemote;
		private GameObject _buttonAddFriend;
		private GameObject _buttonMore;
		private GameObject _buttons;

		private UILabel _textBioBody;
		private UILabel _textPlayerName;
		private UILabel _textOnlineStatus;
		private UILabel _textFP;
		private UILabel _textRank;
		private UISprite _iconDot;

		private GameObject _buttonEditBio;
		private GameObject _buttonVisitFleet;
		private GameObject _buttonVisitBase;
		private GameObject _buttonBack;
		private GameObject _iconRank;

		/// <summary>
		/// Module type id mapped to (placed count, total placement slots); getAllianceModules fills
		/// it and TrayCount draws dots from it.
		/// </summary>
		private Dictionary<int, KeyValuePair<int, int>> _modulesInfo = new Dictionary<int, KeyValuePair<int, int>>();
		/// <summary>
		/// Alliance members ordered by rank; the member tray and the member count both read this
		/// list.
		/// </summary>
		private List<ParadigmRow> _members = new List<ParadigmRow>();

		private TrayAllianceContribution _trayAllianceContribution;
		
		/// <summary>
		/// Panel that fill redraws; its default is info, the first enum value, so the first fill
		/// draws the info panel.
		/// </summary>
		private Tabs _curTab;
		private TabCommander _tabs;
		private TextFieldEditor _nameEditor;
		private TextFieldEditor _messageEditor;
		
		/// <summary>
		/// True when the personal panel should show the player; tapMore sets it false so fill keeps
		/// the member chosen in the list.
		/// </summary>
		private bool _yourPersonal = true;
		/// <summary>
		/// Makes fill bind UI elements and register tabs only once; fill clears it at the end.
		/// </summary>
		private bool _firstFill = true;

		/// <summary>
		/// allianceId -1 selects the player's own alliance. createVisual must run before
		/// getAllianceInfo, because the request's callback calls fill, which looks up children of
		/// _visual.
		/// </summary>
		public ModalAllianceManageNew(int allianceId, Action modalAllianceClose, bool viewMode =  false)
	    {
			_selectedUser = Game.ME;
			if(allianceId == -1)
			{
				allianceId = Convert.ToInt32(Game.ME.alliance.id);
			}

			_allianceId = allianceId;
			_modalAllianceClose = modalAllianceClose;
			_viewMode = viewMode;

			createVisual();
			getAllianceInfo();
	    }

		/// <summary>
		/// Shows or hides all three panels; the personal tab button appears only when the player's
		/// alliance value is nonzero and view mode is off.
		/// </summary>
		public void setAll(bool active)
		{
			setText("textModalTitle",string.Empty);

			_visual.transform.Find("sharedBackgroundLarge/background/info").gameObject.SetActive(active);
			_visual.transform.Find("sharedBackgroundLarge/background/members").gameObject.SetActive(active);
			_visual.transform.Find("sharedBackgroundLarge/background/personal").gameObject.SetActive(active);
			_visual.transform.Find("sharedBackgroundLarge/background/tabPersonal").gameObject.SetActive(Convert.ToInt32(Game.ME.val("alliance").ToString()) != 0 && !_viewMode);
		}

		/// <summary>
		/// Does one-time setup on the first call, then refreshes the player's rank flags and
		/// redraws only the current panel. It relies on the callbacks having set _allianceInfo and
		/// _members first.
		/// </summary>
		private void fill()
		{
			if(_firstFill)
			{
				setAll(true);
				// Starts with the player selected; _meAsMember is null when the alliance was only
				// previewed.
				_selectedMember = _meAsMember;

				_allianceSize = TypeSelect.select("level_functions",47).getInt("level_func");
				
				// Each tab calls a fill method that activates its panel, sets _curTab and calls
				// fill again.
				_tabs = new TabCommander();
				_tabs.addTab(first("tabInfo"),fillInfo);
				_tabs.addTab(first("tabMembers"),fillMembers);

				if(Convert.ToInt32(Game.ME.val("alliance").ToString()) != 0 && !_viewMode)
				{
					// Clicking the personal tab directly always shows the player, so it resets
					// _yourPersonal before filling.
					_tabs.addTab(first("tabPersonal"),delegate
					{
						_yourPersonal = true;
						fillPersonal();
					});
				}

				#region Alliance Info
				_infoTab = first("info");

				_membersTab = first("members");
				_membersTab.SetActive(false);

				_personalTab = first("personal");
				_personalTab.SetActive(false);

				setText("textModalTitle",_allianceInfo.getString("name"));

				// Buttons
				_buttonJoin = first("buttonJoin",_infoTab);
				setButton(tapJoin, _buttonJoin);
				
				_buttonLeave = first("buttonLeave",_infoTab);
				setButton(tapLeave, _buttonLeave);
				
				_buttonChange = first("buttonChange",_infoTab);
				setButton(tapChangePrivacy, _buttonChange);
				
				_buttonEditMessage = first("buttonEditMessage",_infoTab);
				_buttonEditName = first("buttonEditName",_infoTab);
				
				// Texts
				_textAllianceName = first("textAllianceName",_infoTab).GetComponent<UILabel>();				
				_textMemberCount = first("textMemberCount",_infoTab).GetComponent<UILabel>();
				_textAllianceMessageBody = first("textAllianceMessageBody",_infoTab).GetComponent<UILabel>();				
				_textAllianceFP = first("textAllianceFP",_infoTab).GetComponent<UILabel>();
				_textAlliancePrivacy = first("textAlliancePrivacy",_infoTab).GetComponent<UILabel>();				
				_textAllianceMinFP = first("textAllianceMinFp",_infoTab).GetComponent<UILabel>();	
				
				// Works out the player's rank: rank 2 is leader and rank 1 is officer.
				// getYourCurrentRank repeats this on every fill. When the player is in a different
				// alliance and view mode is off, no branch runs and both flags keep their current
				// values.
				if(_viewMode)
				{
					_buttonLeave.SetActive(false);
					_buttonJoin.SetActive(false);
					
					_isLeader = false;
					_isOfficer = false;
				}
				else
				{
					if(Convert.ToInt32(Game.ME.val("alliance").ToString()) == 0)
					{
						_isLeader = false;
						_isOfficer = false;
						
						_buttonLeave.SetActive(false);
						_buttonJoin.SetActive(true);
					}
					else if(Convert.ToInt32(Game.ME.val("alliance").ToString()) == _allianceId)
					{
						first("tabPersonal").SetActive(true);

						_buttonLeave.SetActive(true);
						_buttonJoin.SetActive(false);

						_isLeader = Game.ME.alliance["members"].where("userid",Game.ME.id,"=").first().getInt("rank") == 2;

						if(!_isLeader)
						{
							_isOfficer = Game.ME.alliance["members"].where("userid",Game.ME.id,"=").first().getInt("rank") == 1;
						}
					}
				}
					
				// Only the leader sees the rename, edit message and privacy buttons.
				if(_isLeader)
				{
					_buttonEditName.SetActive(true);
					_buttonEditMessage.SetActive(true);
					_buttonChange.SetActive(true);
				}
				else
				{
					_buttonEditName.SetActive(false);
					_buttonEditMessage.SetActive(false);
					_buttonChange.SetActive(false);
				}
				#endregion

				#region Members Info
				// Every member action button starts hidden; setMemberButtons turns on the ones
				// allowed for the current selection.
				_buttons = first("trayButtons",_membersTab);
				_buttonsTray = first("grid",_buttons).GetComponent<UIGrid>();
				
				_buttonKick = first("buttonKick",_membersTab);
				_buttonKick.SetActive(false);
				_buttonPromote = first("buttonPromote",_membersTab);
				_buttonPromote.SetActive(false);
				_buttonDemote = first("buttonDemote",_membersTab);
				_buttonDemote.SetActive(false);
				_buttonAddFriend = first("buttonAddFriend",_membersTab);
				_buttonAddFriend.SetActive(false);
				_buttonMore = first("buttonMore", _membersTab);
				_buttonMore.SetActive(false);
				
				_buttons.SetActive(false);
				
				setButton( tapMore, _buttonMore);
				setButton( tapAddFriend, _buttonAddFriend);
				setButton( tapDemote, _buttonDemote);
				setButton( tapPromote, _buttonPromote);
				setButton( tapKick, _buttonKick);
				#endregion

				#region MyInfo
				_buttonEditBio = first("buttonEdit",_personalTab);
				_buttonVisitFleet = first("buttonVisitFleets",_personalTab);
				_buttonVisitBase = first("buttonVisitBase",_personalTab);
				_buttonBack = first("buttonBack",_personalTab);
				
				_textBioBody = first("textBioBody",_personalTab).GetComponent<UILabel>();
				_textPlayerName = first("textPlayerName",_personalTab).GetComponent<UILabel>();
				_textOnlineStatus = first("textOnlineStatus",_personalTab).GetComponent<UILabel>();
				_textRank = first("textRank",_personalTab).GetComponent<UILabel>();
				
				_textFP = first("textFP",_personalTab).GetComponent<UILabel>();
				_iconDot = first("iconDot",_personalTab).GetComponent<UISprite>();
				_iconRank = first("IconRank",_personalTab);
				
				// These lambdas read _selectedUser when tapped, so they target whichever member is
				// selected at that moment.
				setButton(delegate { tapViewFleet(_selectedUser.id); }, _buttonVisitFleet);
				setButton(delegate { tapViewBase(_selectedUser.id); }, _buttonVisitBase);
				setButton(tapBack,_buttonBack);
				#endregion
			}

			// Re-reads the player's rank on every redraw, because promote, demote and transfer
			// actions re-fetch the alliance and then call fill.
			getYourCurrentRank();

			if(_curTab == Tabs.info)
			{
				// The minimum-FP label is red when the sum of the player's fleet power is below
				// the minimum, and green otherwise.
				int minFP = _allianceInfo.getInt("min_fp");
				_textAllianceMinFP.color = Game.ME["fleets"].sum("power") < minFP ? Color.red : Color.green;

				// Integer division by 1000. For example 25000 gives "25K" and 500 gives "0K"; only
				// a quotient of exactly 1 (1000 to 1999) shows the raw value, such as "1500".
				minFP = minFP / 1000;
				
				_textAllianceMinFP.text = minFP == 1 ? Stringuistics.get("ModalAllianceManageNew","min_fp_text",_allianceInfo.getString("min_fp")) : Stringuistics.get("ModalAllianceManageNew","min_fp_text",minFP.ToString()+"K");
				
				// An openness value of 2 is shown as private; any other value is shown as public.
				string privacy = _allianceInfo.getInt("openness") == 2 ? Stringuistics.get("ModalAlliancePrivacy","private_alliance") : Stringuistics.get("ModalAlliancePrivacy","public_alliance");
				_textAlliancePrivacy.text = Stringuistics.get("ModalAllianceManageNew","privacy_text",privacy);
				
				_textAllianceMessageBody.text = _allianceInfo.getString("description");

				_textAllianceName.text = _allianceInfo.getString("name");
				_textMemberCount.text = Stringuistics.get("ModalAllianceJoinInfo","members",_members.Count.ToString(),_allianceSize.ToString());

				// Total alliance FP in thousands, truncated: 123456 gives "123K".
				int value = _allianceInfo.getInt("sum_fp");
				value = value/1000;
				
				_textAllianceFP.text = value.ToString() + "K";

				// The editors and the services tray are rebuilt on each info redraw; the old ones
				// are disposed first, so handlers and chicklets do not pile up.
				setUpMessageEditor();
				setUpNameEditor();

				if(_trayAllianceServices != null)
				{
					_trayAllianceServices.dispose();
				}
				_trayAllianceServices = new TrayAllianceServices(first("trayAllianceServices",_infoTab),this);
			}
			else if(_curTab == Tabs.members)
			{
				// Button visibility is set before the tray is rebuilt; fillMembers has already
				// reset the selection to the player.
				setMemberButtons();
				
				if(_trayMembers != null)
				{
					_trayMembers.dispose();
				}
				_trayMembers = new TrayMembers(first("trayMembers",_membersTab),this, _members);
			}
			else if(_curTab == Tabs.personal)
			{
				// When _yourPersonal is false, the member chosen in the list stays selected and is
				// shown.
				if(_yourPersonal)
				{
					_selectedUser = Game.ME;
					_selectedMember = _meAsMember;
				}

				// A description of "0" counts as no bio; the placeholder text is shown only on the
				// player's own profile.
				string description = _selectedUser.val("alliance_description").ToString();
				if(description == "0")
				{
					description = string.Empty;
				}
				
				if(description == string.Empty && _yourPersonal)
				{
					description = Stringuistics.get("ModalAllianceManageNew","empty_member_bio");
				}
				_textBioBody.text = description;
				_textPlayerName.text = _selectedUser.name;

				string rank = Stringuistics.get("ModalAllianceManageNew","member");

				// Rank 1 is shown as officer, rank 2 as leader, and any other value as member.
				if(_selectedMember.getInt("rank") == 1)
				{
					rank = Stringuistics.get("ModalAllianceManageNew","officer");
				}
				else if(_selectedMember.getInt("rank") == 2)
				{
					rank = Stringuistics.get("ModalAllianceManageNew","leader");
				}
				_textRank.text = rank;
				// The ribbon sprite is picked by rank offset 3: rank 0 uses ribbon3 and rank 2
				// uses ribbon5.
				setAtlasAndSprite(getUIAtlas(),"ribbon"+(3+_selectedMember.getInt("rank")),_iconRank);

				int numVal = Convert.ToInt32(_selectedUser["fleets"].sum("power"));
				// The "##########" format prints no digits for zero, so a user with no fleet power
				// shows "FP: ".
				_textFP.text = "FP: " + numVal.ToString("##########");

				string lastSeen = lastSeenDate(_selectedUser);
				_textOnlineStatus.text = lastSeen;
				
				// Online status is found by comparing against the localized string that
				// lastSeenDate returns for users seen in the last ten minutes.
				if(lastSeen == Stringuistics.get("ModalAllianceManage","online_now_alliance"))
				{
					_iconDot.color = Color.green;
				}
				else
				{
					_iconDot.color = Color.red;
				}

				// The visit and back buttons appear only for another member's profile.
				_buttonVisitFleet.SetActive(_selectedUser.id != Game.ME.id);
				_buttonVisitBase.SetActive(_selectedUser.id != Game.ME.id);
				_buttonBack.SetActive(_selectedUser.id != Game.ME.id);
				
				// Only the player's own bio can be edited.
				_buttonEditBio.SetActive(_yourPersonal);
				
				if(_yourPersonal)
				{
					setUpBioEditor();
				}

				if(_trayAllianceContribution != null)
				{
					_trayAllianceContribution.dispose();
				}
				_trayAllianceContribution = new TrayAllianceContribution(first("trayAllianceContribution",_personalTab),this);
			}

			_firstFill = false;
		}

		/// <summary>
		/// Activates the info panel, hides the other two and redraws.
		/// </summary>
		private void fillInfo()
		{
			_infoTab.SetActive(true);
			
			_membersTab.SetActive(false);
			_personalTab.SetActive(false);
			
			_curTab = Tabs.info;
			
			fill();
		}


		/// <summary>
		/// The member tray is rebuilt, so the old highlighted chicklet is dropped and the selection
		/// goes back to the player before the redraw.
		/// </summary>
		private void fillMembers()
		{
			_membersTab.SetActive(true);
			_buttons.SetActive(false);
			
			_infoTab.SetActive(false);
			_personalTab.SetActive(false);
			
			_prevSelected = null;
			
			setMeAsSelected();

			_curTab = Tabs.members;
			
			fill();
		}

		/// <summary>
		/// Decides which member actions appear. In view mode, when the player has no alliance, or
		/// when the player is selected, only add friend can show. friendExists hides it for the
		/// player or an existing friend.
		/// </summary>
		private void setMemberButtons()
		{
			if(_viewMode || Game.ME.val("alliance").ToString() == "0" || _selectedUser.id == Game.ME.id)
			{
				_buttonKick.SetActive(false);
				_buttonPromote.SetActive(false);
				_buttonDemote.SetActive(false);
				
				_buttonMore.SetActive(false);
				_buttonAddFriend.SetActive(!friendExists());
				_buttons.SetActive(true);
				
				// Re-enables the button grid one frame later, after the buttons' active states
				// have changed.
				Game.SINGLETON.WaitOneFrame(delegate { _buttonsTray.enabled = true;});
				return;
			}

			// A leader can kick anyone else, promote anyone but a leader, and demote anyone above
			// rank 0.
			if(_isLeader)
			{
				_buttonKick.SetActive(true);
				_buttonPromote.SetActive(!(_selectedMember.getInt("rank") == 2));
				_buttonDemote.SetActive(!(_selectedMember.getInt("rank") == 0));
			}
			else
			{
				// An officer can kick only members ranked below them; for example an officer of
				// rank 1 can kick rank 0 members only.
				_buttonKick.SetActive(_isOfficer && (_selectedMember.getInt("rank") < _meAsMember.getInt("rank")));
				_buttonPromote.SetActive(false);
				_buttonDemote.SetActive(false);
			}

			_buttonMore.SetActive(true);		
			_buttonAddFriend.SetActive(!friendExists());
			_buttons.SetActive(true);

			Game.SINGLETON.WaitOneFrame(delegate { _buttonsTray.enabled = true;});
		}

		/// <summary>
		/// Activates the personal panel and redraws; whether it shows the player or the selected
		/// member depends on _yourPersonal.
		/// </summary>
		private void fillPersonal()
		{
			_personalTab.SetActive(true);
			
			_infoTab.SetActive(false);
			_membersTab.SetActive(false);
			
			_curTab = Tabs.personal;

			fill();
		}

		/// <summary>
		/// Sets the leader and officer flags from the player's member row when the player belongs
		/// to this alliance. View mode, or an alliance value of 0, clears both flags.
		/// </summary>
		private void getYourCurrentRank()
		{
			if(_viewMode)
			{
				_isLeader = false;
				_isOfficer = false;
			}
			else
			{
				if(Convert.ToInt32(Game.ME.val("alliance").ToString()) == 0)
				{
					_isLeader = false;
					_isOfficer = false;
				}
				else if(Convert.ToInt32(Game.ME.val("alliance").ToString()) == _allianceId)
				{
					_isLeader = Game.ME.alliance["members"].where("userid",Game.ME.id,"=").first().getInt("rank") == 2;
					
					if(!_isLeader)
					{
						_isOfficer = Game.ME.alliance["members"].where("userid",Game.ME.id,"=").first().getInt("rank") == 1;
					}
				}
			}
		}
		
		/// <summary>
		/// Checks fleet power on the client first. If enough, it runs an alliance search by name,
		/// and the join request is sent from that search's callback.
		/// </summary>
		private void tapJoin()
		{
			string name = _allianceInfo.getString("name");
			
			if(Convert.ToInt32(Game.ME["fleets"].sum("power")) < _allianceInfo.getInt("min_fp"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","not_enough_fleet_power_to_join"));
			}
			else
			{
				Game.CONTROLLER.server.AllianceSearch(name,delegate(ServerRequest r) { tapJoinAllianceButtonCallback(r,name); });
			}
		}
		
		/// <summary>
		/// The search result is not read; the callback only sends the join request for _allianceId.
		/// </summary>
		private void tapJoinAllianceButtonCallback(ServerRequest r,string name)
		{
			Game.CONTROLLER.server.AllianceJoin(_allianceId,attemptAllianceJoinCallback);
		}
		
		/// <summary>
		/// Code 1 means joined: the player sees a message, chat is notified, the alliance context
		/// loads, and then the modal closes. Code -6 means too little fleet power. Every other code
		/// is reported as a full alliance.
		/// </summary>
		private void attemptAllianceJoinCallback(ServerRequest r)
		{
			int code = Convert.ToInt32(r.parsed["code"]);
			
			if(code == 1)
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceJoinInfo","joined_alliance"),Stringuistics.get("ModalAllianceJoin","okay"),null);
				Game.CONTROLLER.worldChatDisplay.allianceNotif();
				new ContextLoader(Context.CONTEXT_MODE.ALLIANCE, Game.ME.defaultFleet, 0);
				
				if(_modalAllianceClose != null)
				{
					_modalAllianceClose();
				}
				
				close();
			}
			else if(code == -6)
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","not_enough_fleet_power_to_join"));
				close();
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceJoinInfo","alliance_reached_maximum_capacity"));
				close();
			}
		}
		
		/// <summary>
		/// Asks for confirmation; "No" does nothing and "Yes" sends the leave request.
		/// </summary>
		private void tapLeave()
		{
			List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
			buttons.Add(new ModalGeneralButton("No",delegate {},"grey"));
			buttons.Add(new ModalGeneralButton("Yes",delegate {Game.CONTROLLER.server.AllianceLeave(leaveCallback);},"orange"));
			
			Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManage","sure_to_leave_alliance"),buttons);
		}
		
		/// <summary>
		/// On code "1" the fleet context loads and the close callback runs; any other code is shown
		/// in the error message. The modal closes in both cases.
		/// </summary>
		private void leaveCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","left_alliance"),Stringuistics.get("ModalAllianceManage","okay"),null);
				Game.CONTROLLER.worldChatDisplay.allianceNotif(true);
				new ContextLoader(Context.CONTEXT_MODE.FLEET, Game.ME.defaultFleet, 0);
				
				if(_modalAllianceClose != null)
				{
					_modalAllianceClose();
				}
				close();
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","error_leaving_alliance",code),Stringuistics.get("ModalAllianceManage","okay"),null);
				close();
			}
		}

		/// <summary>
		/// Opens the profile of the member selected in the list. _yourPersonal is set false, so
		/// fill keeps that selection instead of switching back to the player.
		/// </summary>
		private void tapMore()
		{
			_yourPersonal = false;
			_tabs.setCurTab(first("tabPersonal"));
			fillPersonal();
		}

		/// <summary>
		/// Goes back from a member profile to the member list, which resets the selection.
		/// </summary>
		private void tapBack()
		{
			_tabs.setCurTab(first("tabMembers"));
			fillMembers();
		}
		
		private void tapChangePrivacy()
		{
			Game.CONTROLLER.modalLauncher.alliancePrivacy(_allianceInfo, changePrivacyCallback);
		}
		
		/// <summary>
		/// Receives the chosen privacy text and minimum FP from the privacy modal. Private text
		/// maps to flag 2 and anything else to 1. The labels update before the two server requests
		/// are sent, and the min-FP label is always drawn green. Convert.ToInt32 throws on text
		/// that is not a number.
		/// </summary>
		private void changePrivacyCallback(string newPrivacy, string newMinFP)
		{
			int privacyFlag = newPrivacy == Stringuistics.get("ModalAlliancePrivacy","private_alliance") ? 2 : 1;
			_textAlliancePrivacy.text = Stringuistics.get("ModalAllianceManageNew","privacy_text",newPrivacy);
			
			int minFP = Convert.ToInt32(newMinFP);
			minFP = minFP / 1000;
			
			// Uses the same thousands rule as the info panel: a quotient of 1 shows the raw value,
			// any other shows "K".
			_textAllianceMinFP.text = minFP == 1 ? Stringuistics.get("ModalAllianceManageNew","min_fp_text",newMinFP) : Stringuistics.get("ModalAllianceManageNew","min_fp_text",minFP.ToString()+"K");
			_textAllianceMinFP.color = Color.green;
			
			Game.CONTROLLER.server.AllianceManageChangeOpenness(privacyFlag);
			Game.CONTROLLER.server.AllianceManageChangeMinFP(Convert.ToInt32(newMinFP));
		}
		
		/// <summary>
		/// The name editor accepts 4 to 20 characters. Saving does not rename at once: it first
		/// checks that no other alliance already has the name.
		/// </summary>
		private void setUpNameEditor()
		{
			if(_nameEditor != null)
			{
				_nameEditor.dispose();
			}
			
			_nameEditor = new TextFieldEditor(first("textAllianceName"),_buttonEditName);
			_nameEditor.lengthMax = 20;
			_nameEditor.lengthMin = 4;
			_nameEditor.SAVE_TEXT += checkIfNameExists;
			_nameEditor.LENGTH_INVALID += delegate(string savedText) {Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManageNew","alliance_name_at_most"),new List<ModalGeneralButton>(){new ModalGeneralButton("Okay",null,"grey")});};
		}
		
		/// <summary>
		/// Reports the rename result; code "1" means success, and any other code is shown in the
		/// error text.
		/// </summary>
		private void changeNameCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","alliance_name_changed"),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","error_changing_name_alliance",code),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
		}
		
		/// <summary>
		/// The alliance message can be 0 to 445 characters; saving sends it straight to the server.
		/// </summary>
		private void setUpMessageEditor()
		{
			if(_messageEditor != null)
			{
				_messageEditor.dispose();
			}
			
			_messageEditor = new TextFieldEditor(first("textAllianceMessageBody",_infoTab),_buttonEditMessage);
			_messageEditor.lengthMax = 445;
			_messageEditor.lengthMin = 0;
			_messageEditor.SAVE_TEXT += delegate(string savedText)
			{
				Game.CONTROLLER.server.AllianceManageChangeDescription(savedText,changeMessageCallback);
			};
			_messageEditor.LENGTH_INVALID += delegate(string savedText) {Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManageNew","alliiance_description_at_most"),new List<ModalGeneralButton>(){new ModalGeneralButton("Okay",null,"grey")});};
		}
		
		private void changeMessageCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","alliance_message_changed"),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","error_changing_alliance_message",code),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
		}
		
		/// <summary>
		/// The bio editor is kept in _nameEditor, so this call disposes any name editor built
		/// earlier, and the next info redraw disposes this one. Empty text is not sent.
		/// </summary>
		private void setUpBioEditor()
		{
			if(_nameEditor != null)
			{
				_nameEditor.dispose();
			}
			
			_nameEditor = new TextFieldEditor(first("textBioBody",_personalTab),_buttonEditBio);
			_nameEditor.SAVE_TEXT += delegate(string savedText)
			{
				if(savedText != string.Empty)
				{
					Game.CONTROLLER.server.AllianceMemberChangeDescription(savedText,changeMemberBioCallback);
				}
			};
		}
		
		private void changeMemberBioCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","alliance_member_bio_changed"),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","error_changing_alliance_member_message",code),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
		}

		/// <summary>
		/// Sends a friend request for the selected member; nothing is sent when no user is
		/// selected.
		/// </summary>
		private void tapAddFriend()
		{
			if(_selectedUser == null) {return;}
			Game.CONTROLLER.server.FriendAdd(_selectedUser.id,addFriendCallback,_selectedUser.name);
		}
		
		/// <summary>
		/// Resets the selection and re-fetches the alliance, so fill redraws the current panel and
		/// the add friend button is re-evaluated.
		/// </summary>
		private void addFriendCallback(ServerRequest s)
		{
			setMeAsSelected();
			getAllianceInfo();
		}

		/// <summary>
		/// Leaves the modal after starting the fleet view of that user.
		/// </summary>
		private void tapViewFleet(string userid)
		{
			Game.CONTROLLER.viewFleet(userid, null, null);
			close();
		}
		
		private void tapViewBase(string userid)
		{
			Game.CONTROLLER.toContext(Context.CONTEXT_MODE.VISIT, null, 0, userid);
			close();
		}

		/// <summary>
		/// Rank is checked again on tap. The "Yes" lambda reads _selectedUser when it is pressed,
		/// not when the dialog opens.
		/// </summary>
		private void tapDemote()
		{
			if(_isLeader)
			{
				List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
				buttons.Add(new ModalGeneralButton("No",delegate {},"grey"));
				buttons.Add(new ModalGeneralButton("Yes",delegate {Game.CONTROLLER.server.AllianceManageDemote(_selectedUser,delegate(ServerRequest r) {tapDemoteCallback(r);});},"orange"));
				
				Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManageNew","sure_to_demote_member"),buttons);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","not_permitted_to_demote_player"),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
		}
		
		/// <summary>
		/// The result message uses _selectedUser.name, so it must run before setMeAsSelected resets
		/// the selection; the re-fetch then redraws with the new ranks.
		/// </summary>
		private void tapDemoteCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","been_demoted_in_alliance",_selectedUser.name),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","error_trying_to_demote_player",code),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			setMeAsSelected();
			getAllianceInfo();
		}
		
		/// <summary>
		/// For a leader, promoting an officer (rank 1) means transferring leadership; lower ranks
		/// get a normal promotion.
		/// </summary>
		private void tapPromote()
		{
			if(_isLeader)
			{
				if(_selectedMember.getInt("rank") == 1)
				{
					List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
					buttons.Add(new ModalGeneralButton("No",delegate {},"grey"));
					buttons.Add(new ModalGeneralButton("Yes",delegate {Game.CONTROLLER.server.AllianceTransferLeadership(Convert.ToInt32(_selectedUser.id),delegate(ServerRequest r) {tapTransferCallback(r);});},"orange"));
					
					Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManage","sure_to_transfer_leadership"),buttons);
				}
				else
				{
					List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
					buttons.Add(new ModalGeneralButton("No",delegate {},"grey"));
					buttons.Add(new ModalGeneralButton("Yes",delegate {Game.CONTROLLER.server.AllianceManagePromote(_selectedUser,delegate(ServerRequest r) {tapPromoteCallback(r);});},"orange"));
					
					Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManageNew","sure_to_promote_member"),buttons);
				}
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","not_permitted_to_promote_player"),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
		}
		
		private void tapPromoteCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","been_promoted_in_alliance",_selectedUser.name),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManageNew","error_trying_to_promote_player",code),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			setMeAsSelected();
			getAllianceInfo();
		}
		
		/// <summary>
		/// Leaders and officers can ask to kick. Rank limits on the target are applied only through
		/// setMemberButtons hiding the button.
		/// </summary>
		private void tapKick()
		{
			if(_isLeader || _isOfficer)
			{
				List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
				buttons.Add(new ModalGeneralButton("No",delegate {},"grey"));
				buttons.Add(new ModalGeneralButton("Yes",delegate {Game.CONTROLLER.server.AllianceManageKick(_selectedUser,delegate(ServerRequest r) {tapKickCallback(r);});},"orange"));
				
				Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManage","sure_to_remove_member"),buttons);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","not_permitted_to_kick_player"),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
		}
		
		private void tapKickCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","been_removed_from_alliance",_selectedUser.name),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","error_trying_to_remove_player",code),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			setMeAsSelected();
			getAllianceInfo();
		}
		
		/// <summary>
		/// Transfers leadership to the selected member after confirmation; only a leader gets the
		/// dialog.
		/// </summary>
		private void tapTransfer()
		{
			if(_isLeader)
			{
				List<ModalGeneralButton> buttons = new List<ModalGeneralButton>();
				buttons.Add(new ModalGeneralButton("No",delegate {},"grey"));
				buttons.Add(new ModalGeneralButton("Yes",delegate {Game.CONTROLLER.server.AllianceTransferLeadership(Convert.ToInt32(_selectedUser.id),delegate(ServerRequest r) {tapTransferCallback(r);});},"orange"));
				
				Game.CONTROLLER.modalLauncher.general(Stringuistics.get("ModalAllianceManage","sure_to_transfer_leadership"),buttons);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","not_permitted_to_transfer_leadership"),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
		}
		
		/// <summary>
		/// Shows the result with the selected member's name, then resets the selection and
		/// re-fetches, in the same order as the other member-action callbacks.
		/// </summary>
		private void tapTransferCallback(ServerRequest r)
		{
			string code = r.parsed["code"].ToString();
			if(code.Equals("1"))
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","have_transfered_leadership",_selectedUser.name),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			else
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","error_trying_to_transfer_leadership",code),Stringuistics.get("ModalAllianceManage","okay"),null);
			}
			setMeAsSelected();
			getAllianceInfo();
		}
		
		/// <summary>
		/// View mode and players with no alliance use the preview request; the player's own
		/// alliance uses the full request. When the player belongs to a different alliance and view
		/// mode is off, no request is sent.
		/// </summary>
		private void getAllianceInfo()
		{
			if(_viewMode)
			{
				getOtherAllianceInfo();
			}
			else
			{
				if(Convert.ToInt32(Game.ME.val("alliance").ToString()) == 0)
				{
					getOtherAllianceInfo();
				}
				else if(Convert.ToInt32(Game.ME.val("alliance").ToString()) == _allianceId)
				{
					getMyAllianceInfo();
				}
			}
		}
		
		private void getOtherAllianceInfo()
		{
			Game.CONTROLLER.server.AlliancePreview(_allianceId,getOtherAllianceInfoCallback);
		}
		
		/// <summary>
		/// Reads the previewed alliance from the model store by its id. _meAsMember is not set
		/// here, so the selected member row stays null.
		/// </summary>
		private void getOtherAllianceInfoCallback(ServerRequest r)
		{
			_alliance = Game.MODEL.get(_allianceId.ToString(),"alliance") as Alliance;
			_allianceInfo = _alliance["alliances"][string.Empty];
			_members = _alliance["members"].sort("rank",true);

			getAllianceModules();
			fill();
		}
		
		/// <summary>
		/// The two admin checks on the player's alliance run only before the first fill.
		/// </summary>
		private void getMyAllianceInfo()
		{
			if(_firstFill)
			{
				Game.ME.alliance.adminCheck();
				Game.ME.alliance.adminInactivityValidate();
			}

			Game.CONTROLLER.server.GetAlliance(getMyAllianceInfoCallback);
		}
		
		/// <summary>
		/// Sets _meAsMember from the player's id before fill, because the personal panel and the
		/// officer kick rule read it.
		/// </summary>
		private void getMyAllianceInfoCallback(ServerRequest r)
		{
			_alliance = Game.ME.alliance;
			_allianceInfo = _alliance["alliances"][string.Empty];
			_meAsMember = _alliance["members"][Game.ME.id];
			_members = _alliance["members"].sort("rank",true);
			
			getAllianceModules();
			fill();
		}

		/// <summary>
		/// For each module type except the one named Headquarters, stores the number placed and the
		/// number of placement slots. For example, 2 placed out of 5 slots stores (2, 5).
		/// Re-fetches overwrite the existing entries.
		/// </summary>
		private void getAllianceModules()
		{
			TypeTable allianceTypes = TypeSelect.select("alliance_modules");
			
			foreach(TypeRow<string,object> typeRow in allianceTypes)
			{
				if(typeRow.getString("name",true) == "Headquarters")
				{
					continue;
				}

				int type = typeRow.getInt("id");
				
				int currentCount = getCurrentCount(type);
				int totalCount = TypeSelect.select("alliance_module_placements").where("type_id",type,"=").getCount();
				
				if(_modulesInfo.ContainsKey(type))
				{
					_modulesInfo[type] = new KeyValuePair<int, int>(currentCount,totalCount);
				}
				else
				{
					_modulesInfo.Add(type,new KeyValuePair<int, int>(currentCount,totalCount));
				}
			}
		}
		
		/// <summary>
		/// Counts the alliance's module placements whose type row has this type_id.
		/// </summary>
		private int getCurrentCount(int type)
		{
			int curCount = 0;
			
			foreach(ParadigmRow row in _alliance["alliance_module_placements"])
			{
				if(row.type().getInt("type_id") == type)
				{
					curCount += 1;
				}
			}
			
			return curCount;
		}
		
		/// <summary>
		/// Works out the selected member's contribution in one currency. Currency 25 reads forge_in
		/// from the member row. Ids 37 to 41 read the user's currency balance. Any other id sums
		/// the member's infusion amounts whose placement counts for that currency.
		/// </summary>
		private int getContributionAmount(int currencyID)
		{
			int totalAmount = 0;
			
			if(currencyID == 25)
			{
				totalAmount = _selectedMember.getInt("forge_in");
			}
			else if(currencyID >= 37 && currencyID <= 41)
			{
				totalAmount = _selectedUser.currency(currencyID);
			}
			else
			{
				foreach(ParadigmRow row in _alliance["alliance_module_infusions"])
				{
					if(row.getString("userid") == _selectedUser.id)
					{
						if(isCountableModule(currencyID,row.getInt("type")))
						{
							totalAmount += row.getInt("amount");
						}
					}
				}
			}

			return totalAmount;
		}
	
		/// <summary>
		/// For currency 18, placements of type 2 to 5 count; for any other currency, only type 1
		/// counts. For example, currency 45 with a type 1 placement counts.
		/// </summary>
		private bool isCountableModule(int currencyID,int placementID)
		{
			int typeID = TypeSelect.select("alliance_module_placements",placementID).getInt("type_id");
			
			if(currencyID == 18)
			{
				if(typeID >= 2 && typeID <= 5)
				{
					return true;
				}
				return false;
			}
			else
			{
				if(typeID == 1)
				{
					return true;
				}
			}
			return false;
		}
		
		private void checkIfNameExists(string newName)
		{
			Game.CONTROLLER.server.AllianceSearch(newName, delegate(ServerRequest r) { allianceSearchCallback(r,newName); });
		}
		
		/// <summary>
		/// The name counts as taken only on an exact, case-sensitive match among the search
		/// results. When taken, the name label is cleared and no rename is sent.
		/// </summary>
		private void allianceSearchCallback(ServerRequest r,string newName)
		{
			List<object> resultsList = r.parsed["results"] as List<object>;
			
			bool nameExists = false;
			foreach(object checkAllianceAny in resultsList)
			{
				Dictionary<string,object> checkAlliance = checkAllianceAny as Dictionary<string,object>;
				if(checkAlliance["name"].Equals(newName))	{nameExists = true;break;}
			}
			
			if(nameExists)
			{
				Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalAllianceManage","alliance_name_already_exists"),Stringuistics.get("ModalAllianceManage","okay"),null);
				_textAllianceName.text = string.Empty;
			}
			else
			{
				Game.CONTROLLER.server.AllianceManageChangeName(newName,changeNameCallback);
			}
		}
		
		/// <summary>
		/// 2592000 seconds is 30 days and 600 is ten minutes. A gap exactly on either edge gets the
		/// middle branch; for example, a 3600-second gap is passed to TimeToHuman.
		/// </summary>
		private string lastSeenDate(User u)
		{
			int lastSeenSeconds = Convert.ToInt32(u.val("last_request"));
			string lastSeen = string.Empty;
			
			if(lastSeenSeconds < ServerTime.get() - 2592000)
			{
				lastSeen = Stringuistics.get("ModalAllianceManage","last_seen_30D_alliance");
			}
			else if(lastSeenSeconds > ServerTime.get() - 600)
			{
				lastSeen = Stringuistics.get("ModalAllianceManage","online_now_alliance");
			}
			else
			{
				lastSeen = Stringuistics.get("ModalAllianceManage","last_seen_when",Helpers.TimeToHuman(ServerTime.get()-lastSeenSeconds, 2, false, true));
			}
			
			return lastSeen;
		}

		/// <summary>
		/// The player counts as an existing friend, so the add friend button is hidden on their own
		/// profile.
		/// </summary>
		private bool friendExists()
		{
			return _selectedUser.id == Game.ME.id || Game.ME["friends"].where("id",Convert.ToInt32(_selectedUser.id),"=").first() != null;
		}

		/// <summary>
		/// Resets the selection to the player; the member action callbacks call it before
		/// re-fetching.
		/// </summary>
		private void setMeAsSelected()
		{
			_selectedUser = Game.ME;
			_selectedMember = _meAsMember;
		}
		
		private enum Tabs
		{
			info,
			members,
			personal
		}
		
		/// <summary>
		/// Rebuilds the member list: it clears old chicklets and adds one per member row in the
		/// given order.
		/// </summary>
		private class TrayMembers : Tray
		{
			private List<ParadigmRow> _members = new List<ParadigmRow>();
			
			public TrayMembers(GameObject tray,Modal m,List<ParadigmRow> members) : base(tray,m)
			{
				_members = members;
				fill();
			}
			
			public override void fill()
			{
				base.fill();
				clear();
				foreach(ParadigmRow row in _members)
				{
					addChicklet(new ChickletMember(row,this));
				}
				afterFill();
			}
		}

		/// <summary>
		/// One row of the member list. It reads the member's user from the model store and writes
		/// the modal's shared selection fields when clicked.
		/// </summary>
		private class ChickletMember : Chicklet
		{
			private ParadigmRow _member;
			private ModalAllianceManageNew _modal;
			private User _u;
			private bool _selected;
			
			public ChickletMember(ParadigmRow member,Tray t) : base("chickletAllianceManageMembers",t)
			{
				_member = member;
				_u = Game.MODEL.get(_member.getString("userid"),"user") as User;
				_modal = (tray as TrayMembers).modal as ModalAllianceManageNew;
				fill();
			}
			
			private void fill()
			{
				first("textPlayerName").GetComponent<UILabel>().text = _u.nameOnly;
				// The fleet power sum is converted to an int and then stored as a float. The
				// "##########" format drops the fraction and prints nothing for zero.
				float numVal = Convert.ToInt32(_u["fleets"].sum("power"));
				first("textFP").GetComponent<UILabel>().text = numVal.ToString("##########");
				
				string rank = Stringuistics.get("ModalAllianceManageNew","member");
				
				if(_member.getInt("rank") == 1)
				{
					rank = Stringuistics.get("ModalAllianceManageNew","officer");
				}
				else if(_member.getInt("rank") == 2)
				{
					rank = Stringuistics.get("ModalAllianceManageNew","leader");
				}
				first("textRank").GetComponent<UILabel>().text = rank;
				
				setAtlasAndSprite(tray.modal.getUIAtlas(),"ribbon"+(3+_member.getInt("rank")),first("iconRank"));
				setHighlight();
				
				string lastSeen = _modal.lastSeenDate(_u);
				
				if(lastSeen == Stringuistics.get("ModalAllianceManage","online_now_alliance"))
				{
					first("offline").SetActive(false);
					first("online").SetActive(true);
				}
				else
				{
					first("offline").SetActive(true);
					first("online").SetActive(false);
					first("textStatus").GetComponent<UILabel>().text = lastSeen;
				}
				// The click handler is added here, and fill runs only from the constructor, so it
				// is added once.
				UIEventListener.Get(_visual).onClick += memberClick;
			}
			
			/// <summary>
			/// Toggles this row. Selecting clears the previous row's highlight and makes this
			/// member the target; deselecting returns the target to the player. Either way the
			/// action buttons are re-evaluated.
			/// </summary>
			private void memberClick(GameObject g)
			{
				_selected = !_selected;
				
				if(_selected)
				{
					if(_modal._prevSelected != null)
					{
						_modal._prevSelected._selected = false;
						_modal._prevSelected.setHighlight();
					}
					_modal._prevSelected = this;
					_modal._selectedMember = _member;
					_modal._selectedUser = _u;
				}
				else
				{
					_modal._prevSelected = null;
					_modal._selectedMember = _modal._meAsMember;
					_modal._selectedUser = Game.ME;
				}
				
				setHighlight();
				_modal.setMemberButtons();
			}
			
			/// <summary>
			/// Selected rows get a dark orange highlight, (156, 100, 0) out of 255, with the scale
			/// tween running; unselected rows are clear with the tween stopped.
			/// </summary>
			private void setHighlight()
			{
				if(_visual == null)	{return;}
				
				Color highlightColor = new Color(156f/255f,100f/255f,0f);
				if(!_selected)	{highlightColor = Color.clear;}
				
				first("highLight").GetComponent<TweenScale>().enabled = _selected;
				first("highLight").GetComponent<UISprite>().color = highlightColor;
			}
		}
		
		/// <summary>
		/// Shows the selected member's contribution for a fixed list of eight currencies; the last
		/// five get an icon width adjustment.
		/// </summary>
		private class TrayAllianceContribution : Tray
		{
			public TrayAllianceContribution(GameObject tray, Modal m) : base(tray, m)
			{
				fill();
			}
			
			public override void fill()
			{
				base.fill();
				clear();

				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",18),this));
				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",45),this));
				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",25),this));
				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",41),this,true));
				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",40),this,true));
				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",39),this,true));
				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",38),this,true));
				addChicklet(new ChickletAllianceContribution(TypeSelect.select("currencies",37),this,true));

				afterFill();
			}
		}
		
		private class ChickletAllianceContribution : Chicklet
		{
			private TypeRow<string,object> _currency;
			private bool _adjustAspectRatio;
			
			public ChickletAllianceContribution(TypeRow<string,object> currency,Tray t,bool adjustAspectRatio = false) : base("chickletAllianceContribution",t)
			{
				_currency = currency;
				_adjustAspectRatio = adjustAspectRatio;
				fill();
			}
			
			private void fill()
			{
				first("textContributionTitle").GetComponent<UILabel>().text = Stringuistics.get("ModalAllianceManageNew","contibuted_currency_name",_currency.getString("name",true));
				setAtlasAndSprite(tray.modal.getUIAtlas(),_currency.getString("icon",true),first("textContributionIcon"));
				// The amount comes from the modal's getContributionAmount, which reads the current
				// _selectedUser and _selectedMember.
				first("textContributionAmount").GetComponent<UILabel>().text = ((tray as TrayAllianceContribution).modal as ModalAllianceManageNew).getContributionAmount(_currency.getInt("id")).ToString();

				if(_adjustAspectRatio)
				{
					// Sets the width to height times 67/91; for example a height of 91 gives 67,
					// and a height of 60 gives 44.18, which Convert.ToInt32 rounds to 44.
					float newWidth = first("textContributionIcon").GetComponent<UIWidget>().height/91f*67f;
					first("textContributionIcon").GetComponent<UIWidget>().width = Convert.ToInt32(newWidth);
				}
			}
		}

		/// <summary>
		/// Lists every alliance module type except ids 1 and 6, each with a row of count dots.
		/// </summary>
		private class TrayAllianceServices : Tray
		{
			public TrayAllianceServices(GameObject tray,Modal m) : base(tray,m)
			{
				fill();
			}
			
			public override void fill()
			{
				base.fill();
				clear();
				
				foreach(TypeRow<string,object> typeRow in TypeSelect.select("alliance_modules"))
				{
					if(typeRow.getInt("id") == 1 || typeRow.getInt("id") == 6)
					{
						continue;
					}
					addChicklet(new ChickletAllianceManageInfo(typeRow,this));
				}
				afterFill();
			}
		}

		private class ChickletAllianceManageInfo : Chicklet
		{
			private TypeRow<string,object> _buildingRow;
			private TrayCount _trayCount;
			
			public ChickletAllianceManageInfo(TypeRow<string,object> buildingRow,Tray t) : base("chickletAllianceManageInfo",t)
			{
				_buildingRow = buildingRow;
				fill();
			}
			
			private void fill()
			{
				setAtlasAndSprite(tray.modal.getAllianceAtlas(),_buildingRow.getString("flat",true),first("iconBuilding"));
				first("textBuildingName").GetComponent<UILabel>().text = _buildingRow.getString("name",true);
				
				if(_trayCount != null)
				{
					_trayCount.dispose();
				}
				// The dot tray reads _modulesInfo for this module id, which getAllianceModules
				// fills before fill draws the info panel.
				_trayCount = new TrayCount(_buildingRow.getInt("id"),first("trayCount"),((tray as TrayAllianceServices).modal as ModalAllianceManageNew));
			}
		}

		private class TrayCount : Tray
		{
			private int _type;

			public TrayCount(int type,GameObject tray,Modal m) : base(tray,m)
			{
				_type = type;
				fill();
			}
			
			/// <summary>
			/// Draws one dot per placement slot: the first "placed count" dots are filled and the
			/// rest are empty. For (2, 5) that gives two filled dots and three empty ones. The
			/// indexer throws if the type has no entry.
			/// </summary>
			public override void fill()
			{
				int dotsToFill = 0;
				while(dotsToFill < (modal as ModalAllianceManageNew)._modulesInfo[_type].Value)
				{
					if(dotsToFill < (modal as ModalAllianceManageNew)._modulesInfo[_type].Key)
					{
						addChicklet(new ChickletDot(true,this));
					}
					else
					{
						addChicklet(new ChickletDot(false,this));
					}

					dotsToFill += 1;
				}
			}
		}

		private class ChickletDot : Chicklet
		{
			/// <summary>
			/// Shows exactly one of the filled and empty sprites.
			/// </summary>
			public ChickletDot(bool isfull,Tray tray) : base("chickletAllianceManageDot",tray)
			{
				first("filled").SetActive(isfull);
				first("empty").SetActive(!isfull);
			}
		}
}
