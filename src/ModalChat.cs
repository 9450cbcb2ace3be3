/*
 * Shows one page of alliance chat from the server as chatboxes, each with nested replies and
 * optional gift or welcome attachments. fill asks the server for page _page, and gotChat lays the
 * returned posts out top to bottom under "cont" and refreshes the prev and next buttons. _loading
 * is set before each request and cleared in gotChat, so prev and next taps made during a request
 * are ignored. Posting, replying and introducing open other modals whose CLOSE event refills the
 * list, and posting also returns to the first page.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ModalChat : Modal {
	/// <summary>
	/// The first call to fill uses this to wire the buttons and cache the objects once.
	/// </summary>
	private bool _firstFill = true;
	private int _page;
	private bool _loading;

	private GameObject _buttonPrev;
	private GameObject _buttonNext;
	private GameObject _noMessages;
	private GameObject _introButton;
	/// <summary>
	/// Set when the latest page came back with no posts; it hides the next button.
	/// </summary>
	private bool _atEnd;

	/// <summary>
	/// Posts whose post_timestamp is greater than this stamp are drawn in green.
	/// </summary>
	private int _newStamp;

	public ModalChat() {
		createVisual();
		fill();
	}

	public override void open() {
		base.open();
	}
	
	public override void close() {
		base.close();
	}

	private void fill() {
		if (_firstFill) {
			_firstFill = false;
			// The stamp is read only on the first fill, so refills keep highlighting against the
			// value read when the modal was built.
			_newStamp = Convert.ToInt32(Game.ME.val("last_chat"));
			setButton(() => { tapPost(0); }, null, "postButton");
			setButton(tapNext, null, "nextButton");
			setButton(tapPrev, null, "prevButton");
			setButton(tapIntroduce, null, "introButton");
			_buttonNext = first("nextButton", null);
			_buttonPrev = first("prevButton", null);
			_noMessages = first("textModalNoMessages", null);
			_introButton = first("introButton", null);
		}

		if (!_loading) {
			_loading = true;
			// The no-messages text stays hidden until gotChat knows whether the page is empty.
			_noMessages.SetActive(false);
			// When intro is 1 the intro button is hidden, and nothing in this class shows it
			// again.
			if (Convert.ToInt32(Game.ME.val("intro")) == 1) {
				setActive(_introButton, false);
			}

			// Old chatboxes are destroyed before the request, so the list stays empty while the
			// page loads.
			clear();
			updateButtons();
			Game.CONTROLLER.server.AllianceChatGet(_page, gotChat);
		}

		_firstFill = false;
	}

	private void gotChat(ServerRequest s) {
		// A response that arrives after the modal has closed is ignored.
		if (closed) {
			return;
		}

		List<object> results = s.parsed["chat"] as List<object>;
		// Boxes stack downward. Each one starts at y, and y then drops by the box's background
		// height plus a 20 gap. Heights 150 and 200 put the boxes at 0 and -170, and the next box
		// at -390.
		int y = 0;
		int count = 0;
		foreach (object item in results) {
			count++;
			GameObject cb = createChatBox(item as Dictionary<string, object>, 1800);
			cb.transform.localPosition = new Vector3(0.0f, y);
			cb.transform.SetParent(first("cont", null).transform, false);
			NGUITools.BringForward(cb);
			NGUITools.MarkParentAsChanged(cb);
			int height = first("background", cb).GetComponent<UIWidget>().height;
			y -= height + 20;
		}

		_loading = false;
		// An empty page marks the end and hides the next button. An empty page 0 also shows the
		// no-messages text.
		_atEnd = count == 0;

		_noMessages.SetActive(count == 0);
		NGUITools.BringForward(_noMessages);
		updateButtons();
		NGUITools.BringForward(first("cont", null));
		// The scroll view is reset so each newly loaded page starts at the top.
		first("chats", null).GetComponentInChildren<UIScrollView>().ResetPosition();
	}

	private void clear() {
		GameObject cont = first("cont", null);
		// Children are destroyed from the last index down to 0.
		int eggs = cont.transform.childCount;
		for (int i = eggs - 1; i >= 0; i--) {
			NGUITools.Destroy(cont.transform.GetChild(i).gameObject);
		}
	}

	// return the generated chatbox
	private GameObject createChatBox(Dictionary<string, object> chat, int width, int depth = 1) {
		// Builds a box recursively. Each reply becomes a child box 80 narrower and indented 80,
		// with depth raised by one. From depth 5 on, the reply button is removed.
		GameObject main = create("ui/chicklets/chickletChat");

		// main background
		first("background", main).GetComponent<UIWidget>().SetDimensions(width, 100);

		// text
		setText("textChickletDescription", chat["body"], main);
		// The label gets the box width minus 40 for padding. Its height is set to 1 here, and its
		// measured bounds are used further down.
		first("textChickletDescription", main).GetComponent<UIWidget>().SetDimensions(width - 40, 1); // 40 for paddings

		// highlight new posts
		if (_newStamp < Convert.ToInt32(chat["post_timestamp"])) {
			first("textChickletDescription", main).GetComponent<UILabel>().color = new Color(0.0f, 1.0f, 0.0f);
		}

		// reply button
		GameObject replyObj = first("reply", main);
		// Depth limit: boxes at depth 5 or deeper get no reply button. Shallower boxes reply to
		// this post's id.
		if (depth >= 5) {
			NGUITools.Destroy(replyObj);
			replyObj = null;
		} else {
			setButton(() => { tapPost(Convert.ToInt32(chat["id"])); }, main, "reply");
			// Bringing the button forward waits one frame.
			Game.SINGLETON.WaitOneFrame(() => NGUITools.BringForward(replyObj));
		}

		// author name
		string author = chat["author_name"] + string.Empty;
		string authorType = "user";
		// author_type defaults to "user" when it is missing or empty.
		if (chat.ContainsKey("author_type") && !chat["author_type"].ToString().Equals(string.Empty)) {
			authorType = chat["author_type"].ToString();
		}

		ParadigmObject authorModel = Game.MODEL.get(chat["author"] + string.Empty, authorType);
		// The row set is looked up by the plural of the type, for example "users" or "alliances".
		if (authorModel != null && authorModel[authorType + "s"].get(string.Empty) != null) {
			author = authorModel[authorType + "s"].first().getString("name");
		}

		// Alliance authors are shown green and underlined through NGUI colour and underline
		// markup. User authors take User.name, which overrides the earlier name.
		if (authorType.Equals("alliance")) {
			author = "[00ff00][u]" + author + "[/u][-]";
		} else if (authorType.Equals("user")) {
			author = (authorModel as User).name;
		}

		// The label shows the seconds between the server time and the post time as readable text.
		string postTime = Helpers.TimeToHuman(ServerTime.get() -  Convert.ToInt32(chat["post_timestamp"]), 2, false, true);
		if (author != null) {
			author = author.Replace(Environment.NewLine, string.Empty);
		}
		author = author.Trim();
		setText("textChickletAuthor", author + " [" + postTime + " ago]", main);

		// attachment
		if (chat.ContainsKey("a") && chat["a"].ToString() != string.Empty) {
			handleAttachment(
				first("textChickletDescription", main),
				MiniJSON.Json.Deserialize(chat["a"] as string) as List<object>,
				chat
			);
		}

		// chat down size
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(first("textChickletDescription", main).transform);
		// Replies start 90 below the text's height. Text 60 tall puts the first reply at y -150.
		int y = ((int)bounds.size.y + 90) * -1; // 90 of offset to text
		// The extra 20 of padding applies only when there are no replies, because any reply sets
		// it to 0.
		int replyOffset = 20;

		// chat replies
		List<object> replies = chat["replies"] as List<object>;
		foreach (object item in replies) {
			replyOffset = 0;
			GameObject cb = createChatBox(item as Dictionary<string, object>, width - 80, depth + 1); // -80 for indent
			cb.transform.SetParent(main.transform, false);
			NGUITools.BringForward(cb);
			NGUITools.MarkParentAsChanged(cb);

			// Each reply is measured after it is parented, so its size includes its own nested
			// replies. The next reply goes that height plus 20 lower.
			Bounds b = NGUIMath.CalculateAbsoluteWidgetBounds(cb.transform);
			int repHeight = (int)b.size.y;
			cb.transform.localPosition = new Vector3(80.0f, y); // 80 for indentation
			y -= repHeight + 20;
		}

		// grow main chatbox
		int height = (int)NGUIMath.CalculateAbsoluteWidgetBounds(main.transform).size.y;
		first("background", main).GetComponent<UIWidget>().SetDimensions(width, height + replyOffset);

		// alter reply button if we have one
		if (replyObj != null) {
			// The reply button moves to the top-right corner now that the width is final.
			first("reply", main).transform.localPosition = new Vector3(width - 15, -15);
		}

		return main;
	}

	private void updateButtons() {
		// Prev shows only past page 0. Next shows until a page comes back empty.
		_buttonPrev.SetActive(_page > 0);
		_buttonNext.SetActive(!_atEnd);

		if (_buttonPrev.GetActive()) {
			NGUITools.BringForward(_buttonPrev);
		}

		if (_buttonNext.GetActive()) {
			NGUITools.BringForward(_buttonNext);
		}
	}

	// button actions
	private void tapPost(int replyTo = 0) {
		Modal m = Game.CONTROLLER.modalLauncher.chatPost(replyTo);
		// After the post modal closes, the list reloads from page 0 so the new post is visible.
		m.CLOSE += (object sender, EventArgs e) => {
			_page = 0;
			this.fill();
		};
	}

	private void tapPrev() {
		// Taps are ignored while a request is running, so _page can't change mid-request.
		if (_loading) {
			return;
		}

		this._page -= 1;
		this.fill();
	}

	private void tapNext() {
		if (_loading) {
			return;
		}

		// _atEnd is recalculated when the next page arrives.
		this._page += 1;
		this.fill();
	}

	private void tapIntroduce() {
		Modal m = Game.CONTROLLER.modalLauncher.chatIntro();
		m.CLOSE += (object sender, EventArgs e) => {
			// The list refills after the intro modal closes, which also rechecks whether the intro
			// button is hidden.
			this.fill();
		};
	}

#region attach

	private void handleAttachment(GameObject text, List<object> attachment, Dictionary<string, object> post) {
		// Each attachment entry is sent on by its "type" field. Unknown types are skipped.
		foreach (object a in attachment) {
			Dictionary<string, object> item = a as Dictionary<string, object>;
			string type = Convert.ToString(item["type"]);

			switch (type) {
				case "gift": {
					this.attachGift(text, item, post);
					break;
				}

				case "intro": {
					this.attachIntro(text, item, post);
					break;
				}

				default: {
					break;
				}
			}
		}
	}

	private void attachGift(GameObject text, Dictionary<string, object> item, Dictionary<string, object> post) {
		// The gift widget is added as a child of the text label and placed 100 below the label's
		// measured height.
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(text.transform);
		GameObject gift = NGUITools.AddChild(text, Helpers.resourceLoad("ui/shared/sharedAttachmentGift"));
		gift.transform.localPosition = new Vector3(0.0f, bounds.size.y * -1.0f - 100.0f);
		// Holds the accepting user's id, or 0 while the gift is unopened.
		int accepted = Convert.ToInt32(item["accepted"]);
		TypeRow<string, object> currency = TypeSelect.select("currencies", Convert.ToInt32(item["subtype"]));
		// The gift type is found by its currency, and its rarity picks the background sprite.
		TypeRow<string, object> giftType = TypeSelect.select("alliance_gifts")
			.where("currency", currency.getInt("id"), "=")
			.first();
		TypeRow<string, object> rarity = TypeSelect.select("rarities", giftType.getInt("rarity"));

		setImage("background", rarity.getString("thin", false), gift, false);
		setImage("icon", currency.getString("icon", false), gift, false);
		// For an unopened gift, the author sees a not-opened note while every other player gets an
		// open button.
		if (accepted == 0) {
			if (post["author"] + string.Empty == Game.ME.id) {
				first("openButton", gift).SetActive(false);
				setText("openText", Stringuistics.get("ModalChat", "gift_not_opened"), gift);
			} else {
				setText("openText", string.Empty, gift);
				setButton(() => { openGift(gift, Convert.ToInt32(post["id"]), currency.getInt("id")); }, gift, "openButton");
				Game.SINGLETON.WaitOneFrame(() => NGUITools.BringForward(first("openButton", gift)));
			}
		} else {
			first("openButton", gift).SetActive(false);
			string accepter = "member";
			// The accepter is shown as "member" unless the user model has a row.
			User user = Game.MODEL.get(accepted + string.Empty, "user") as User;
			if (user["users"][string.Empty] != null) {
				accepter = user.val("name") + string.Empty;
			}

			setText("openText", Stringuistics.get("ModalChat", "gift_accepted", accepter), gift);
		}

		NGUITools.BringForward(gift);
	}

	private void openGift(GameObject gift, int postId, int currencyId) {
		// The lambda keeps the gift widget so the callback can update it.
		Game.CONTROLLER.server.ChatGiftAccept(postId, currencyId, (ServerRequest s) => {
			this.openGiftCallback(s, gift);
		});
	}

	private void openGiftCallback(ServerRequest s, GameObject gift) {
		int code = Convert.ToInt32(s.parsed["code"]);
		// Any code other than 1 is treated as the gift being gone. A message is shown and the
		// label is updated.
		if (code != 1) {
			Game.CONTROLLER.modalLauncher.basicMessage(Stringuistics.get("ModalChat", "gift_already_used"));
			setText("openText", Stringuistics.get("ModalChat", "gift_not_available"), gift);
		} else {
			Game.CONTROLLER.modalLauncher.itemsReceived(s, false);
			setText("openText", Stringuistics.get("ModalChat", "gift_accepted_title"), gift);
		}

		// The open button is hidden after either outcome.
		if (first("openButton", gift) != null) {
			first("openButton", gift).SetActive(false);
		}
	}

	private void attachIntro(GameObject text, Dictionary<string, object> item, Dictionary<string, object> post) {
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(text.transform);
		GameObject gift = NGUITools.AddChild(text, Helpers.resourceLoad("ui/shared/sharedAttachmentIntro"));
		gift.transform.localPosition = new Vector3(0.0f, bounds.size.y * -1.0f - 100.0f);

		bool mine = false;
		// "gifts" lists the ids of users who already sent a welcome gift. mine becomes true when
		// the current player is among them.
		List<object> allies = item["gifts"] as List<object>;
		foreach (object a in allies) {
			if (a + string.Empty == Game.ME.id) {
				mine = true;
				break;
			}
		}

		// There are three cases. The author sees the welcome message, players who haven't sent a
		// gift see the button, and players who have sent one see the sent text.
		if (post["author"] + string.Empty == Game.ME.id) {
			first("welcomeText", gift).GetComponentInChildren<UILabel>().alpha = 1.0f;
			first("welcomeText", gift).GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalChat", "alliance_welcome_message", Game.ME.alliance.val("name").ToString());
			first("welcomeButton", gift).SetActive(false);
		} else if (!mine) {
			first("welcomeText", gift).GetComponentInChildren<UILabel>().alpha = 0.0f;
			setButton(() => { sendWelcomeGift(gift, Convert.ToInt32(post["id"])); }, gift, "welcomeButton");
			Game.SINGLETON.WaitOneFrame(() => NGUITools.BringForward(first("welcomeButton", gift)));
		} else {
			first("welcomeButton", gift).SetActive(false);
			first("welcomeText", gift).GetComponentInChildren<UILabel>().alpha = 1.0f;
			first("welcomeText", gift).GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalChat", "gift_sent");
		}

		NGUITools.BringForward(gift);
	}

	private void sendWelcomeGift(GameObject gift, int postId) {
		// The UI switches to sent before the request goes out, so the button can't be tapped
		// again. The response only sets userPostedGift.
		first("welcomeText", gift).GetComponentInChildren<UILabel>().alpha = 1.0f;
		first("welcomeText", gift).GetComponentInChildren<UILabel>().text = Stringuistics.get("ModalChat", "gift_sent");
		first("welcomeButton", gift).SetActive(false);

		Game.CONTROLLER.server.ChatSendWelcomeGift(postId, (ServerRequest s) => {
			Game.ME.alliance.userPostedGift = true;
		});
	}
#endregion
}
