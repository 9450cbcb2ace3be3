/*
 * Runs the daily login reward dialog. It shows today's, tomorrow's and the missBox payout, claims
 * today's payout through the server, and animates a five-segment progress bar whose filled
 * segments unlock prize buttons. The constructor reads the claim state, builds the sounds and
 * calls fill, which creates the RewardManager before the PointProgressBar because the bar's fill
 * callbacks call into the rewards. Bar changes go through PointProgressBar.updateValue, whose
 * returned duration drives the TextNumberAnimator label counts so numbers and bar finish together.
 * Every bar and text tween is tracked in _runningTweens, which tapClaim checks before it lets the
 * dialog close.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class ModalDailyLoginReward : Modal
{
	/// <summary>
	/// The streak counting today's login, one more than the stored daily streak; it picks the
	/// payout shown on the claim button.
	/// </summary>
	private int _streak;
	private bool _hasCollected;
	/// <summary>
	/// True until fill first runs, so the button wiring happens only on the first fill.
	/// </summary>
	private bool _firstFill = true;

	private ModalDailyLoginReward.PointProgressBar _bigBar;
	protected ModalDailyLoginReward.RewardManager rewards;
	/// <summary>
	/// Payout for the current streak, set by setClaimButton and read by tapClaim, so setClaimButton
	/// must run before a claim.
	/// </summary>
	private Dropper payoutToday;

	private AudioSource _tickSource;
	private AudioSource _popSource;

	/// <summary>
	/// Tweens still playing; tapClaim will not close while this list is non-empty, and each entry
	/// removes itself when its tween completes.
	/// </summary>
	private List<Tweener> _runningTweens;

	public ModalDailyLoginReward()
	{
		_hasCollected = Game.ME.hasClaimedDailyRewardToday();
		_streak = Game.ME.getDailyStreak() + 1;

		_runningTweens = new List<Tweener>();
		this.createVisual();

		// Both sources are added to the visual, so createVisual must run first.
		this._tickSource = this._visual.AddComponent<AudioSource>();
		this._tickSource.volume = 0.4f;

		this._popSource = this._visual.AddComponent<AudioSource>();

		this._tickSource.clip = Resources.Load("audio/shorttick") as AudioClip;

		this._popSource.clip = Resources.Load("audio/gammaBlast") as AudioClip;

		this.fill();
	}

	// Filling function
	private void fill()
	{
		if (this._firstFill)
		{
			this.setButton(new Action(this.tapClaim), this.first("claimButton"), "button");
			this.first("sharedCloseButton").SetActive(false);
		}

		// This local is the day-one payout for missBox and is separate from the payoutToday field
		// assigned in setClaimButton.
		Dropper payoutToday = this.payoutForStreak(1);
		// Example: stored streak 3 makes _streak 4, so tomorrow shows row 5 of daily_point_payout,
		// clamped to the last row.
		Dropper payoutTomorrow = this.payoutForStreak(this._streak + 1);

		this.fillRewardBox(this.first("missBox"), payoutToday.getAmount(0));
		this.fillRewardBox(this.first("tomorrowBox"), payoutTomorrow.getAmount(0));
		this.setClaimButton();

		this.setText("dailyEssenceCount", Game.ME.currency(48).ToString());
		this.setText("dailyStreakCount", Stringuistics.get("ModalDailyLoginReward", "daily_login_streak", new string[]
		{
			Game.ME.getDailyStreak().ToString()
		}));
		this.setText("textNextRewardTime", Stringuistics.get("ModalDailyLoginReward", "time_left_to_next_reward", new string[]
		{
			Helpers.TimeToHuman(Helpers.timeToEndOfDay, 2)
		}));

		// Rewards are built before the bar because the bar's constructor starts fill tweens whose
		// completion calls rewards.popReward.
		this.rewards = new ModalDailyLoginReward.RewardManager(this);
		this._bigBar = new ModalDailyLoginReward.PointProgressBar(Game.ME.currency(48), this);
		this._firstFill = false;
	}

	// Tap the claim button
	private void tapClaim()
	{
		if (this._hasCollected)
		{
			// Once claimed, the button closes the dialog, but taps are ignored while any bar or
			// count tween still plays.
			if (this._runningTweens.Count > 0)
			{
				return;
			}

			// Complete tweens before moving on
			HOTween.Complete();
			this.close();
			return;
		}

		// claim login by essence
		Game.CONTROLLER.server.DailyRewardClaim(new Action<ServerRequest>(this.claimCallback));
		// addValue returns the time the bar needs to reach its new value, which becomes the
		// duration of both count animations.
		float num = this._bigBar.addValue(this.payoutToday.getAmount(0));

		// AUTO CLAIM
		TextNumberAnimator textNumberAnimator = new TextNumberAnimator(this.first("rewardText", this.first("claimButton")), 0, num, this, new Action(this.setClaimButton));
		textNumberAnimator.animate();

		// IS HAPPENING
		TextNumberAnimator textNumberAnimator2 = new TextNumberAnimator(this.first("dailyEssenceCount"), Game.ME.currency(48) + this.payoutToday.getAmount(0), num, this, null);
		textNumberAnimator2.animate();

		this._hasCollected = true;
	}

	// Login callback
	private void claimCallback(ServerRequest r)
	{
		// Only code 1 counts as success; any other code returns without further action.
		if (Convert.ToInt32(r.parsed["code"]) != 1)
		{
			return;
		}
	}

	// Fill the reward box with the correct amount of essence
	private void fillRewardBox(GameObject box, int value)
	{
		this.setText("rewardText", value.ToString(), box);
	}

	// Set claim button text and value
	private void setClaimButton()
	{
		if (this._hasCollected)
		{
			this.setText("rewardText", Stringuistics.get("ModalDailyLoginReward", "reward_collected"), this.first("claimButton"));
			this.setText("textButton", Stringuistics.get("ModalDailyLoginReward", "close_window"), this.first("claimButton"));
			return;
		}

		// Unclaimed: the button shows the payout for _streak.
		this.payoutToday = this.payoutForStreak(this._streak);
		this.fillRewardBox(this.first("claimButton"), this.payoutToday.getAmount(0));
	}

	// Get Payout for streak from type table
	private Dropper payoutForStreak(int streak)
	{
		// Streaks past the table's row count use the last row, e.g. streak 9 with 7 rows selects
		// row 7.
		int count = TypeSelect.select("daily_point_payout").getCount();
		if (streak > count)
		{
			streak = count;
		}
		return new Dropper(TypeSelect.select("daily_point_payout", streak).getString("payout", false));
	}

	// Play the Bar ticking sound
	private void playBarTick(int barValue)
	{
		// A tick that is already sounding is left to finish, so rapid bar updates don't restart
		// the clip; mute skips the sound.
		if (this._tickSource.isPlaying || SoundPlayer.SoundMute)
		{
			return;
		}

		// Pitch runs from 1 at an empty bar to 3 at a full one; halfway gives 2.
		float pitch = this._bigBar.calcPerceivedPercentage(barValue) * 2f + 1f;
		this._tickSource.pitch = pitch;
		this._tickSource.Play();
	}

	// Play gem dropping tone
	private void playPop(int rewardNum)
	{
		if (SoundPlayer.SoundMute)
		{
			return;
		}

		// Pitch rises with the reward index: reward 0 plays at 1, reward 4 at 5.
		float pitch = (float)rewardNum + 1f;
		this._popSource.pitch = pitch;
		this._popSource.Play();
	}


	// BarSegment
	public class BarSegment
	{
		/// <summary>
		/// One UIProgressBar covering the absolute range from _startValue to _maxValue; fractions
		/// are computed within that range.
		/// </summary>
		public const float animationTime = 0.75f;
		private UIProgressBar _bar;
		private int _maxValue;
		private int _startValue;
		private ModalDailyLoginReward _parentModal;

		public BarSegment(UIProgressBar bar, int barStartValue, int barMaxValue, ModalDailyLoginReward parentModal)
		{
			this._bar = bar;
			this._parentModal = parentModal;
			this._startValue = barStartValue;
			this._maxValue = barMaxValue;
		}

		public void setProgress(int value, Action finishCallback = null)
		{
			// Converts an absolute value into a fraction of this segment: start 100, max 250 and
			// value 175 give 0.5. Only the top is clamped, so a value past max fills the bar
			// exactly.
			float num = (float)value - (float)this._startValue;
			float num2 = (float)this._maxValue - (float)this._startValue;
			float num3 = num / num2;

			if (num3 > 1f)
			{
				num3 = 1f;
			}

			this.tweenBar(num3, finishCallback);
		}

		public int getMax()
		{
			return this._maxValue;
		}

		public int getStart()
		{
			return this._startValue;
		}

		private void tweenBar(float to, Action finishCallback = null)
		{
			// HOTween drives the bar's value property by name over 0.75 s with an ease-out.
			Tweener tween = HOTween.To(this._bar, 0.75f, "value", to, false, EaseType.EaseOutCubic, 0f);
			// Registered with the modal so tapClaim won't close mid-animation; on completion it is
			// removed after finishCallback runs, and that callback may start the next segment's
			// tween.
			this._parentModal._runningTweens.Add(tween);

			tween.ApplyCallback(
				CallbackType.OnComplete,
				delegate(TweenEvent p_callbackData)
				{
					if (finishCallback != null)
					{
						finishCallback();
					}
					this._parentModal._runningTweens.Remove(tween);
				}
			);

			tween.ApplyCallback(
				CallbackType.OnUpdate,
				delegate(TweenEvent p_callbackData)
				{
					this._parentModal.playBarTick((int)(this._bar.value * this._maxValue + this._startValue));
				}
			);
		}
	}

	// PointProgressBar
	public class PointProgressBar
	{
		/// <summary>
		/// Five segments in cost order; segment i ends at the cost of daily_prize row i+1 and
		/// begins where the previous segment ended.
		/// </summary>
		private List<ModalDailyLoginReward.BarSegment> segments;
		private int _value;
		/// <summary>
		/// Index of the segment the last fill or empty chain reached; the next update starts from
		/// here.
		/// </summary>
		private int _segmentInProgress;
		private ModalDailyLoginReward _parentModal;

		public PointProgressBar(int value, ModalDailyLoginReward parentModal)
		{
			this._parentModal = parentModal;

			this.segments = new List<ModalDailyLoginReward.BarSegment>();
			GameObject root = this._parentModal.first("bottom");
			TypeTable dailyPrize = TypeSelect.select("daily_prize");

			int num = 0;
			this._value = value;

			for (int i = 0; i < 5; i++)
			{
				// Example: costs 100, 250 and 500 give segments [0,100], [100,250] and [250,500].
				int num2 = dailyPrize[i + 1].getInt("cost");

				ModalDailyLoginReward.BarSegment barSegment = new ModalDailyLoginReward.BarSegment(this._parentModal.first("barSegment" + i, root).GetComponentInChildren<UIProgressBar>(), num, num2, this._parentModal);
				this.segments.Insert(i, barSegment);

				num = num2;
			}

			this.initialBarFill();
		}


		public void initialBarFill()
		{
			this._segmentInProgress = 0;
			this.fillBar(0);
		}

		private void fillBar(int barId)
		{
			if (barId >= this.segments.Count)
			{
				return;
			}

			this._segmentInProgress = barId;

			// Segments fill one after another: a reached segment tweens to full, and its
			// completion pops its reward and starts the next. Value 300 with costs 100, 250, 500
			// fills segments 0 and 1, pops rewards 0 and 1, then stops at 0.2 of segment 2.
			if (this.segments[barId].getMax() > this._value)
			{
				// If not enough value yet, just fill to "value"
				this.segments[barId].setProgress(this._value, null);
			}
			else if (this.segments[barId].getMax() <= this._value)
			{
				// If enough value, fill to max and move on
				this.segments[barId].setProgress(this._value, delegate
				{
					this._parentModal.rewards.popReward(barId);
					this.fillBar(barId + 1);
				});
			}
		}

		private void emptyBar(int barId)
		{
			if (barId >= this.segments.Count || barId < 0)
			{
				return;
			}

			this._segmentInProgress = barId;

			// Walks backwards: a segment the value has dropped below empties, then revokes the
			// reward of the segment before it and moves on to that segment; the segment holding
			// the value ends the chain.
			if (this._value < this.segments[barId].getStart())
			{
				this.segments[barId].setProgress(this._value, delegate
				{
					this._parentModal.rewards.revokeReward(barId - 1);
					this.emptyBar(barId - 1);
				});
			}
			else
			{
				this.segments[barId].setProgress(this._value, null);
			}
		}

		public float updateValue(int newValue)
		{
			float num = 0f;
			int num2 = 0;

			// Finds the segment whose [start, max) holds newValue; past the last cost, the loop
			// ends on the last index.
			for (int i = 0; i < this.segments.Count; i++)
			{
				num2 = i;
				if (this.segments[i].getStart() <= newValue && this.segments[i].getMax() > newValue)
				{
					break;
				}
			}

			int num3 = this._segmentInProgress - num2;
			// The duration is 0.75 s for each segment crossed plus one: going from segment 0 to
			// segment 2 gives (2+1)*0.75 = 2.25 s. It is returned even when newValue equals the
			// current value and nothing animates.
			num = (float)(Math.Abs(num3) + 1) * 0.75f;

			// Both chains start from _segmentInProgress, the segment the previous chain last
			// reached.
			if (newValue < this._value)
			{
				this._value = newValue;
				this.emptyBar(this._segmentInProgress);
			}
			else if (newValue > this._value)
			{
				this._value = newValue;
				this.fillBar(this._segmentInProgress);
			}

			return num;
		}

		public float addValue(int val)
		{
			return this.updateValue(this._value + val);
		}

		public float calcPerceivedPercentage(int barValue)
		{
			float num = 0f;
			// Each segment counts equally whatever its cost span. With 5 segments and costs 100
			// and 250, value 175 gives 0.2 + (75/150)*0.2 = 0.3.
			float num2 = 1f / (float)this.segments.Count;
			for (int i = 0; i < this.segments.Count; i++)
			{
				if (barValue > this.segments[i].getMax())
				{
					num += num2;
				}
				else
				{
					int num3 = this.segments[i].getMax() - this.segments[i].getStart();
					num += ((float)barValue - (float)this.segments[i].getStart()) / (float)num3 * num2;
					break;
				}
			}

			return num;
		}
	}

	// Reward
	public class Reward
	{
		/// <summary>
		/// The daily_prize row; reward slot i holds id i+1 and pops when bar segment i fills.
		/// </summary>
		public int id;

		private GameObject _reward;
		private GameObject _star;
		private GameObject _button;
		private ModalDailyLoginReward _parentModal;

		private int _cost;
		private bool enabled;

		public Reward(GameObject rewardRoot, int rewardId, ModalDailyLoginReward parentModal)
		{
			this._reward = rewardRoot;
			this.id = rewardId;
			this._cost = TypeSelect.select("daily_prize", this.id).getInt("cost");
			this._parentModal = parentModal;

			this._star = this._reward.transform.Find("star").gameObject;
			this._button = this._reward.transform.Find("currencyIcon").gameObject;

			// Starts hidden and untappable; setEnabled reveals it once the bar passes its cost.
			this._star.SetActive(false);
			this._button.GetComponent<UIButton>().onClick.Add(new EventDelegate(new EventDelegate.Callback(this.tapButton)));
			this._button.GetComponent<UIButton>().enabled = false;
		}

		public void setEnabled(bool newEnabled)
		{
			// An unchanged state returns early, so repeated pops or revokes don't toggle the
			// components again.
			if (this.enabled == newEnabled)
			{
				return;
			}

			this.enabled = newEnabled;
			this._star.SetActive(this.enabled);
			this._button.GetComponent<UIButton>().enabled = this.enabled;
			this._button.GetComponent<TweenScale>().enabled = true; // hack to make the tween scale properly
		}

		public bool isEnabled()
		{
			return this.enabled;
		}

		private void tapButton()
		{
			// Confirm
			TypeRow<string, object> dailyPrize = TypeSelect.select("daily_prize", this.id);
			Dropper first = new Dropper(dailyPrize.getString("reward", false));
			string itemName = "prize";
			// Names the first drop entry for the prompt: drop sets and currencies use their table
			// names, and anything else stays "prize".
			if (first.getType(0) == "drop")
			{
				itemName = TypeSelect.select("drop_sets", first.getSubtype(0)).getString("name", true);
			}
			else if (first.getType(0) == "currency")
			{
				itemName = TypeSelect.select("currencies", first.getSubtype(0)).getString("name", true);
			}

			string body = Stringuistics.get("ModalDailyLoginReward", "claim_reward", new string[]
			{
				itemName
			});

			List<ModalGeneralButton> list = new List<ModalGeneralButton>();
			// No runs an empty action; Yes goes on to confirmTap.
			list.Add(new ModalGeneralButton(Stringuistics.get("ModalDailyLoginReward", "no_button"), delegate
			{
			}, "grey"));
			list.Add(new ModalGeneralButton(Stringuistics.get("ModalDailyLoginReward", "yes_button"), new Action(this.confirmTap), "orange"));

			// Shows the confirmation with the prize's cost in currency 48.
			Game.CONTROLLER.modalLauncher.general(body, list, new CurrencyAmount(48, dailyPrize.getInt("cost")), null, null);
		}

		private void confirmTap()
		{
			TypeRow<string, object> dailyPrize = TypeSelect.select("daily_prize", this.id);

			// When the balance is short, ResolveCurrency gets the negative shortfall (balance 30
			// and cost 100 pass -70), and on success it calls confirmTap again, which checks the
			// balance again.
			if (Game.ME.currency(48) < dailyPrize.getInt("cost"))
			{
				new ResolveCurrency(
					48,
					Game.ME.currency(48) - dailyPrize.getInt("cost"),
					delegate
					{
						confirmTap();
					},
					delegate
					{
					},
					ResolveCurrency.PromptMode.Prompt);

				return;
			}

			// The button stays disabled until the server replies, so another tap can't send a
			// second spend.
			this._button.GetComponent<UIButton>().enabled = false;

			Game.CONTROLLER.server.DailyRewardSpend(this.id, new Action<ServerRequest>(this.rewardClaimCallback));
		}

		private void rewardClaimCallback(ServerRequest r)
		{
			// Re-enabled on any reply, whether it succeeded or not.
			this._button.GetComponent<UIButton>().enabled = true;
			if (Convert.ToInt32(r.parsed["code"]) != 1)
			{
				return;
			}

			// Dispatch rewards...
			Modal modal = Game.CONTROLLER.modalLauncher.itemsReceived(r, false);
			// Only after the received-items dialog closes does the bar drop by the prize cost,
			// which may empty segments and revoke rewards; the balance label counts to the balance
			// read at that moment.
			modal.CLOSE += delegate(object sender, EventArgs e)
			{
				float num = this._parentModal._bigBar.addValue(TypeSelect.select("daily_prize", this.id).getInt("cost") * -1);
				TextNumberAnimator textNumberAnimator = new TextNumberAnimator(this._parentModal.first("dailyEssenceCount"), Game.ME.currency(48), num, this._parentModal, null);
				textNumberAnimator.animate();
			};
		}

		public int getCost()
		{
			return this._cost;
		}
	}

	public class RewardManager
	{
		private List<ModalDailyLoginReward.Reward> _rewards;
		private ModalDailyLoginReward _parentModal;
		private TypeTable prizes;

		public RewardManager(ModalDailyLoginReward parentModal)
		{
			this._parentModal = parentModal;
			this._rewards = new List<ModalDailyLoginReward.Reward>();

			GameObject root = this._parentModal.first("bottom");

			// Slot i comes from the object named reward0 to reward4 under "bottom" and gets
			// daily_prize id i+1.
			for (int i = 0; i < 5; i++)
			{
				this._rewards.Add(new ModalDailyLoginReward.Reward(this._parentModal.first("reward" + i, root), i + 1, this._parentModal));
			}
		}

		public void popReward(int i)
		{
			this._rewards[i].setEnabled(true);
			// The pop pitch follows the slot index.
			this._parentModal.playPop(i);
		}

		public void revokeReward(int i)
		{
			this._rewards[i].setEnabled(false);
		}

		private void determineRewardState(int valueCheck)
		{
			for (int i = 0; i < this._rewards.Count; i++)
			{
				// Enables each reward whose cost is at least valueCheck and disables the rest.
				if (this._rewards[i].getCost() >= valueCheck)
				{
					this._rewards[i].setEnabled(true);
				}
				else if (this._rewards[i].getCost() < valueCheck)
				{
					this._rewards[i].setEnabled(false);
				}
			}
		}

		public int getMaxRewardValue()
		{
			// The cost of the last slot, id 5.
			return this._rewards[this._rewards.Count - 1].getCost();
		}
	}

	public class TextNumberAnimator
	{
		public bool isDone;
		/// <summary>
		/// HOTween tweens this field by the name "startVal", so renaming it breaks the animation;
		/// it starts as the label's current number.
		/// </summary>
		public int startVal;
		private UILabel _targetText;
		private int _newNumber;
		private float _animationTime;
		private Action _externalCallback;
		private ModalDailyLoginReward _parentModal;

		public TextNumberAnimator(GameObject textToAnimate, int newNumber, float animationTime, ModalDailyLoginReward modal, Action completeCallback = null)
		{
			this._targetText = textToAnimate.GetComponent<UILabel>();
			this._newNumber = newNumber;
			this._animationTime = animationTime;
			this._externalCallback = completeCallback;
			this._parentModal = modal;
		}

		public void animate()
		{
			// The label must hold a plain integer, or Convert.ToInt32 throws a FormatException.
			this.startVal = Convert.ToInt32(this._targetText.text);

			Tweener tween = HOTween.To(this, this._animationTime, "startVal", this._newNumber, false, EaseType.EaseOutCubic, 0f);
			this._parentModal._runningTweens.Add(tween);

			tween.ApplyCallback(
				CallbackType.OnComplete,
				delegate(TweenEvent p_callbackData)
				{
					// Completion marks the animator done, runs the caller's callback, then drops
					// the tween from the modal's list.
					this.animationComplete();

					if (this._externalCallback != null)
					{
						this._externalCallback();
					}

					this._parentModal._runningTweens.Remove(tween);
				}
			);

			tween.ApplyCallback(
				CallbackType.OnUpdate,
				delegate(TweenEvent p_callbackData)
				{
					// Each update writes the tweened value into the label.
					this._targetText.text = startVal.ToString();
				}
			);
		}

		private void animationComplete()
		{
			this.isDone = true;
		}
	}
}
