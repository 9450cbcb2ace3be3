/*
 * Shows an advisor message as a panel that slides up from below the camera, types its dialogue
 * page by page, and slides down to close. The message row chosen by the type id supplies the
 * pages, a timer and a mode. A nested state machine owns the page index and moves through the
 * Opening, Typing, Waiting and Complete states, then Close. Background taps reach the current
 * state's tappedContinue, so the same tap skips typing, advances a page or ends the message
 * depending on state. NEW_PAGE subscribers are told each time a page finishes typing.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class ModalAdvisor : Modal
{
    int _typeId;
    UILabel _continueText;
    UILabel _dialogText;
    AdvisorStateMachine _advisorMachine;
    AdvisorMode _mode;
    bool _firstFill = true;

    public ModalAdvisor(int typeTableId)
    {
        // _typeId must be set before the state machine is built, since its constructor loads the
        // message row through id and sets the mode on this modal.
        _typeId = typeTableId;

        _advisorMachine = new AdvisorStateMachine(this);

        _openSoundEffect = "barFull";
        _closeSoundEffect = null;
        _blurAnimations = false;
        _transitionAnimations = false;

        createVisual();
        fill();
    }

    public event Action NEW_PAGE;

    public override void open()
    {
        _blurAnimations = false;
        base.open();
        // The depth is raised after base.open, then the machine resets to page 0 and starts the
        // slide-up.
        _panel.GetComponent<UIPanel>().depth = 200000;
        _advisorMachine.open();
    }

    public int typeRowId
    {
        get
        {
            return _typeId;
        }
    }

    protected int id
    {
        get
        {
            return _typeId;
        }
    }

    private void fill()
    {
        // The label lookups and the background click hook happen once; hooking a second time would
        // make each tap call clickedEvent twice.
        if (_firstFill)
        {
            _continueText = first("textModalContinue").GetComponent<UILabel>();
            _continueText.alpha = 0;
            _dialogText = first("textModalDescription").GetComponentInChildren<UILabel>();           
            _dialogText.text = string.Empty;

            UIEventListener.Get(first("background")).onClick += clickedEvent;
        }

        _firstFill = false;
    }

    protected UILabel continueText
    {
        get
        {
            return _continueText;
        }
    }

    protected UILabel dialogText
    {
        get
        {
            return _dialogText;
        }
    }

    protected AdvisorMode mode
    {
        get
        {
            return _mode;
        }
    }

    private AdvisorMode convertStringToMode(string mode)
    {
        // Case is ignored, so a mode of tip parses to Tip; a string that matches no member makes
        // Enum.Parse throw.
        return (AdvisorMode)Enum.Parse(typeof(AdvisorMode), mode, true);
    }

    public void switchType(int type)
    {
        // Changes the id that id and typeRowId return; after its first call, fill does no lookups.
        _typeId = type;
        fill();
    }

    private void setType(string type)
    {
        _mode = convertStringToMode(type);
    }

    private void fillContinueText(string text, Color color, float alpha = 0.8f)
    {
        this._continueText.text = text;
        this._continueText.color = color;
        this._continueText.alpha = alpha;
    }

    private void triggerNewPageEvent()
    {
        // This check makes raising the event with no subscribers do nothing instead of throwing.
        if (NEW_PAGE != null) {
            NEW_PAGE();
        }
    }

    private void clickedEvent(GameObject o)
    {
        _advisorMachine.tappedContinue();
    }

    class AdvisorStateMachine : StateMachine
    {
        protected TeletypeBetter teletype;
        private int currentPage = 0;
        /// <summary>
        /// Holds the message row's timer, which CompleteState reads to schedule an automatic close
        /// in Tip mode.
        /// </summary>
        private int _timeToClose = 0;
        private string[] _textPages;
        private ModalAdvisor _modal;

        public AdvisorStateMachine(ModalAdvisor modal)
        {
            _modal = modal;

            loadMessage();
        }

        private int messagePageCount
        {
            get
            {
                return _textPages.Length;
            }
        }

        private int timeToClose
        {
            get
            {
                return _timeToClose;
            }
        }

        public void tappedContinue()
        {
            ((AdvisorState)_state).tappedContinue();
        }

        public void open()
        {
            currentPage = 0;
            this.toState<OpeningState>();
        }

        private string getTextForPage(int id)
        {
            return this._textPages[id];
        }

        private void loadMessage()
        {
            TypeRow<string, object> messageData = TypeSelect.select("advisor_messages", _modal.id);
            // Literal backslash-n pairs in the stored dialogue become newlines, and literal
            // backslash-p pairs split pages. For example, stored text Hi\nthere\pBye gives two
            // pages: Hi and there on two lines, then Bye. Text with no separator gives a single
            // page.
            _textPages = messageData.getString("dialogue", true).Replace("\\n", "\n").Split(new string[] { "\\p" }, StringSplitOptions.None);
            _timeToClose = messageData.getInt("timer");
            _modal.setType(messageData.getString("mode"));
        }

        public class AdvisorState : State
        {
            protected AdvisorStateMachine advisorMachine;

            public AdvisorState()
            {
            }

            protected ModalAdvisor modal
            {
                get
                {
                    return advisorMachine._modal;
                }
            }

            public override void enter() {
                base.enter();
                // This is set after base.enter, and every state calls base.enter first, so
                // advisorMachine is ready before a state's own enter code uses it.
                advisorMachine = (AdvisorStateMachine)_machine;
            }

            public virtual void tappedContinue() {
            }

        }

        public class TypingState : AdvisorState
        {
            public TypingState()
            {
            }

            public override void enter()
            {
                base.enter();
                doNextTextPage();
            }

            public override void tappedContinue()
            {
                // Tapping while typing jumps the teletype to the end of the current page.
                advisorMachine.teletype.skipToEnd();
            }

            private void teletypeText()
            {
                // Types the page at currentPage into the dialog label; teletypeComplete is called
                // when the page is done.
                advisorMachine.teletype = new TeletypeBetter(modal.dialogText, advisorMachine.getTextForPage(advisorMachine.currentPage), 0.01F, 10, string.Empty, string.Empty, teletypeComplete);

            }

            private void doNextTextPage()
            {
                modal.continueText.alpha = 0;
                teletypeText();
            }

            
            private void teletypeComplete()
            {
                modal.triggerNewPageEvent();
                // Traced for two pages: after page 0, currentPage becomes 1, which is below 2, so
                // Waiting follows. A tap types page 1, then currentPage becomes 2 and Complete is
                // entered.
                advisorMachine.currentPage++;

                if (advisorMachine.currentPage >= advisorMachine.messagePageCount)
                {
                    advisorMachine.toState<CompleteState>();
                } else
                {
                    advisorMachine.toState<WaitingState>();
                }
            }

        }

        public class WaitingState : AdvisorState
        {
            public WaitingState()
            {
            }

            public override void enter()
            {
                base.enter();
                modal.fillContinueText("Continue >>>", new Color(1, 1, 0));
            }

            public override void tappedContinue()
            {
                advisorMachine.toState<TypingState>();
            }
        }

        public class CompleteState : AdvisorState
        {
            public CompleteState()
            {
            }

            public override void enter()
            {
                base.enter();
                modal.fillContinueText("End Transmission >>", new Color(0, 1, 0));
                // Only Tip messages with a positive timer close on their own, by calling
                // tappedContinue after the timer.
                if (modal.mode == AdvisorMode.Tip && advisorMachine.timeToClose > 0)
                {
                    Game.SINGLETON.DelayedCallback(this.tappedContinue, advisorMachine.timeToClose);
                }
            }

            public override void tappedContinue()
            {
                // The delayed call may fire after a tap has already moved on, so Close is entered
                // only if Complete is still the current state.
                if (advisorMachine._state is CompleteState)
                {
                    advisorMachine.toState<CloseState>();
                }
            }
        }

        public class CloseState : AdvisorState
        {
            public CloseState()
            {
            }

            public override void enter()
            {
               base.enter();
               SoundPlayer.PlaySound("newBuilding", 1, false);
               slideDown();
            }

            void slideDown()
            {
                UIWidget panel = this.modal.visual.GetComponent<UIWidget>();
                TweenParms parms = new TweenParms();
                // Tweens the bottom anchor back to -500, the start offset that slideUp uses, and
                // closes the modal when the tween ends.
                parms.Prop("absolute", -500);
                // Time-scale independent updates let the tween run even while Unity's time scale
                // is zero.
                parms.UpdateType(UpdateType.TimeScaleIndependentUpdate);
                Tweener tweener = HOTween.To(panel.bottomAnchor, 0.25F, parms);
                tweener.ApplyCallback(CallbackType.OnComplete, (p_callbackData) => {
                    this.modal.close();
                });
            }
        }

        public class OpeningState : AdvisorState
        {
            public OpeningState()
            {
            }

            public override void enter()
            {
                base.enter();
                slideUp(typingState);
            }

            void typingState()
            {
                advisorMachine.toState<TypingState>();
            }

            void slideUp(Action callback)
            {
                // The bottom pivot and camera-relative anchors put the panel's bottom 500 units
                // below the camera's bottom edge and its right edge 40 units past the camera's
                // right. The bottom offset then tweens to 170 over 0.25 seconds before the
                // callback enters Typing.
                this.modal.visual.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Bottom;
                UIWidget panel = this.modal.visual.GetComponent<UIWidget>();
                Transform camera = GameObject.Find("UI Root").transform.Find("Camera");
                setAnchor(panel.rightAnchor, camera, 1, 40);
                setAnchor(panel.bottomAnchor, camera, 0, -500);


                TweenParms parms = new TweenParms();
                parms.Prop("absolute", 170);
                parms.UpdateType(UpdateType.TimeScaleIndependentUpdate);
                Tweener tweener = HOTween.To(panel.bottomAnchor,0.25F, parms);
                tweener.ApplyCallback(CallbackType.OnComplete, (p_callbackData) =>
                {
                    callback();
                });
            }

            private void setAnchor(UIRect.AnchorPoint anchor, Transform camera, int relative, int absolute)
            {
            	anchor.target = camera;
                anchor.relative = relative;
            	anchor.absolute = absolute;
            }
        }   
    }

    public enum AdvisorMode
    {
        Dialogue,
        Static,
        Tip,
        Soft
    }
}
