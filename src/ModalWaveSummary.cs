/*
 * Shows the results of the rift wave that just ended, offers three power-ups, and reports the wave
 * to the server. The summarised wave is always the game state's current wave minus one. The first
 * fill caches labels and wires buttons. It also starts a quarter-second timer whose tick refreshes
 * the countdown text, and it sends RiftWaveCleared through prizes(). The reply lands in gotPrizes,
 * which fills the energy label, adds reward chicklets one at a time into "block", and shows ladder
 * points. On the final wave the power-up picker is hidden and only the summary button leads out.
 * Closing disposes the timer and may start a slot prompt.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModalWaveSummary : Modal
{
    /// <summary>
    /// _i counts prizes already placed, and _base and _step set their x layout inside "block".
    /// _deploys holds this player's deploys in the summarised wave.
    /// </summary>
    private int _i,_base,_step,_deploys;
    private UILabel _powerUpL, _powerUpM, _powerUpR;
    private UILabel _timeLeft, _victoryText, _roundKills, _roundMostKills, _energy;
    private GameObject _buttonToSummary;
    private TickingTimer _timer;
    private bool _firstFill = true, _finalWave;

    public ModalWaveSummary()
    {
        createVisual();
        fill();
    }
    
    public override void close() {
        base.close();

        if (_timer != null)
        {
            _timer.dispose();
            _timer = null;
        }
        // After any close that is not the final wave, a ResolveSlots for 10 is started whenever
        // fewer than 10 item slots are open. Both of its callbacks are empty.
        if (Game.ME.itemSlotsOpen < 10 && !_finalWave)
        {
            new ResolveSlots(10, () =>
            {
            }, () =>
            {
            });
        }
    }

    void fill()
    {
        // With the game state at wave 4, w is 3, so every label and the server report describe
        // wave 3.
        int w = Game.CONTROLLER.context.getModule<RiftGameState>().wave - 1;

        if (_firstFill)
        {
            TypeRow<string, object> rift = TypeSelect.select("rift_tiers", Game.CONTROLLER.contextRift.riftSettings.tier);
            // The final wave is the one whose index equals the rift tier's max_waves.
            _finalWave = w == rift.getInt("max_waves");

            // Calls tick every 0.25 seconds until close disposes the timer.
            _timer = new TickingTimer(0.25f, 0, null, tick);

            _powerUpL = first("textModalBonus",first("powerUpL")).GetComponentInChildren<UILabel>();
            _powerUpM = first("textModalBonus",first("powerUpM")).GetComponentInChildren<UILabel>();
            _powerUpR = first("textModalBonus",first("powerUpR")).GetComponentInChildren<UILabel>();
            
            setButton(()=>pickPowerUp(RiftWavePowerUp.PowerUps.Tactical), first("powerUpL"),"button");
            setButton(()=>pickPowerUp(RiftWavePowerUp.PowerUps.Pylon), first("powerUpM"),"button");
            setButton(()=>pickPowerUp(RiftWavePowerUp.PowerUps.Deploy), first("powerUpR"),"button");

            _timeLeft = first("textModalSubTitle").GetComponentInChildren<UILabel>();
            _victoryText = first("textModalTitle").GetComponentInChildren<UILabel>();
            _roundKills = first("textModalKills").GetComponentInChildren<UILabel>();
            _roundMostKills = first("textModalMost").GetComponentInChildren<UILabel>();
            _energy = first("textModalEarnedValue").GetComponentInChildren<UILabel>();
            // Read here, before prizes() runs, because the report sends this count.
            _deploys = Game.CONTROLLER.context.getModule<RiftMetrics>().myDeploysInRound(w);

            _buttonToSummary = first("buttonToSummary");

            setButton(tapToSummary,null,"buttonToSummary");

            // Runs only inside the first-fill branch, so the wave report goes to the server once
            // per modal.
            prizes();

            if (_finalWave)
            {
                _timeLeft.text = Stringuistics.get("ModalWaveSummary", "rift_completed");
                first("selectPowerUp").SetActive(false);
            }
            else
            {
                _buttonToSummary.SetActive(false);
            }
        }

        // Power-up texts and kill stats are rewritten on every fill. Only the lookups and the
        // report are done once.
        _powerUpL.text = Game.CONTROLLER.context.getModule<RiftWavePowerUp>().text(RiftWavePowerUp.PowerUps.Tactical);
        _powerUpM.text = Game.CONTROLLER.context.getModule<RiftWavePowerUp>().text(RiftWavePowerUp.PowerUps.Pylon);
        _powerUpR.text = Game.CONTROLLER.context.getModule<RiftWavePowerUp>().text(RiftWavePowerUp.PowerUps.Deploy);

        _victoryText.text = Stringuistics.get("ModalWaveSummary", "wave_clear", w.ToString());

        // The most-kills label gets an empty name when the metrics return no leader.
        string n = string.Empty;
        User top = Game.CONTROLLER.context.getModule<RiftMetrics>().roundKillLeader(w);
        if (top != null)
            n = top.name.ToString();

        _roundKills.text = Stringuistics.get("ModalWaveSummary", "kills_this_round", Game.CONTROLLER.context.getModule<RiftMetrics>().myKillsInRound(w).ToString());
        _roundMostKills.text = Stringuistics.get("ModalWaveSummary", "most_kills", n, Game.CONTROLLER.context.getModule<RiftMetrics>().roundKillLeaderScore(w).ToString());

        // Sets the countdown text at once instead of leaving it blank until the timer's first
        // tick.
        tick();

        _firstFill = false;
    }

    private void tapToSummary()
    {
        close();
    }

    private void pickPowerUp(RiftWavePowerUp.PowerUps p)
    {
        Game.CONTROLLER.context.getModule<RiftWavePowerUp>().used(p);

        close();
    }

    void tick()
    {
        // The rift context being gone means the rift has ended, so the summary closes itself.
        if (Game.CONTROLLER.contextRift == null)
        {
            close();
            return;
        }

        int b = Game.CONTROLLER.context.getModule<RiftGameState>().timeToNextWave();

        // The final wave always shows the completed text. Otherwise -1 and -2 from timeToNextWave
        // choose fixed messages, and any other value is shown as a number.
        if (_finalWave)
        {
            _timeLeft.text = Stringuistics.get("ModalWaveSummary", "rift_completed");
        } else if (b == -1)
        {
            _timeLeft.text = Stringuistics.get("ModalWaveSummary", "wave_begins");
        }
        else if (b == -2)
        {
            _timeLeft.text = Stringuistics.get("ModalWaveSummary", "wave_has_begun");
        }
        else
        {
            _timeLeft.text = Stringuistics.get("ModalWaveSummary", "wave_begins_in", b.ToString());
        }
    }

    void prizes()
    {
        int w = Game.CONTROLLER.context.getModule<RiftGameState>().wave - 1;

        int k = Game.CONTROLLER.context.getModule<RiftMetrics>().myKillsInRound(w);
        int allkills = Game.CONTROLLER.context.getModule<RiftMetrics>().myKills();

        int pylons = Game.CONTROLLER.context.getModule<DestroyedItemTracker>().numPylonsLeft();

        // The kill tracker's serialized string travels with the report. The reply goes to
        // gotPrizes.
        string j = Game.CONTROLLER.context.getModule<KillTracker>().serializeAndPurge();
        
        Game.CONTROLLER.server.RiftWaveCleared(w, k, allkills, _deploys, Game.CONTROLLER.contextRift.riftSettings.tier, pylons, j, gotPrizes);
        
    }

    void gotPrizes(ServerRequest s)
    {
        // The reply can arrive after the player has already closed the modal, and then it is
        // ignored.
        if (closed)
            return;

        // A response code other than 1 closes the modal without showing any rewards.
        if (System.Convert.ToInt32(s.parsed["code"]) != 1)
        {
            close();
            return;
        }

        _energy.text = "x" + s.parsed["energy"] + " " + TypeSelect.select("currencies", 42).getString("name", true);

        if (s.parsed.ContainsKey("drops"))
        {
            List<object> drops = s.parsed["drops"] as List<object>;
            if (drops != null)
            {
                List<Dictionary<string, object>> rewards = ModalBattleSummary.DropsToRewards(drops);

                // Lays prizes evenly across the block minus 150 units. For a width of 750, w is
                // 600, _base is -300+170 = -130 and, with three rewards, _step is 600/4 = 150.
                // That places the prizes at x -130, 20 and 170.
                float w = first("block").GetComponent<UIWidget>().width - 150;

                _base = (int)(w / -2f) + 170;
                _step = (int)(w / (rewards.Count + 1));

                int i = 0;
                foreach (Dictionary<string, object> drop in rewards)
                {
                    // Copies the drop into a local so each delayed callback captures its own drop.
                    Dictionary<string, object> scoped = drop;
                    // Staggers the chicklets by 0.1 seconds each, so the third appears 0.2 seconds
                    // after the reply.
                    Game.SINGLETON.DelayedCallback(()=>addPrize(scoped), i * 0.1f);
                    i++;
                }
            }
        }
        
        object ladderId;

        GameObject go = first("ladderPoints");

        // Makes the ladder widget visible and fills it only when the reply carries
        // "ladder_points". Its "amount" is shown with the rift ladder's name and icon.
        if (s.parsed.TryGetValue("ladder_points", out ladderId))
        {
            go.GetComponent<UIWidget>().alpha = 1;

            Dictionary<string, object> ladderData = ladderId as Dictionary<string, object>;

            TypeRow<string, object> ladder = TypeSelect.select("ladder_names").where("type", "rift", "=").first();

            first("name", go).GetComponent<UILabel>().text = ladder.getString("name", true);

            first("points", go).GetComponent<UILabel>().text = Stringuistics.get("ModalWaveSummary", "points", ladderData["amount"].ToString());

            setAtlasAndSprite(ladder.getString("atlas", true), ladder.getString("icon", true), first("flat", go), false);
        }
    }

    /// <summary>
    /// Placement uses _i instead of the loop index, so the slot follows the order in which
    /// chicklets are actually added. A prize whose callback fires after close is skipped.
    /// </summary>
    void addPrize(Dictionary<string, object> drop)
    {
        if (closed)
            return;

        GameObject go = Helpers.create("ui/chicklets/chickletItemReceivedSmall");

        ModalBattleSummary.FillRewardChicklet(go, drop, this);

        // Removes the chicklet's "upper" and "lower" children after the reward fill, keeping the
        // rest of the small item view.
        NGUITools.Destroy(first("upper", go));
        NGUITools.Destroy(first("lower", go));

        // Tapping a prize's "curtains" raises that chicklet above its neighbours.
        UIEventListener.Get(first("curtains", go)).onClick += (g) => tapPrize(go);

        SoundPlayer.PlaySound("thunk", 1, true);

        go.transform.SetParent(first("block").transform, false);

        NGUITools.MarkParentAsChanged(go);

        go.transform.localPosition = new Vector3(_base + (_step*_i),0f,0f);

        // Bringing the chicklet forward waits one frame, until after it has been parented and the
        // parent marked changed.
        Game.SINGLETON.WaitOneFrame(()=>NGUITools.BringForward(go));
        
        _i++;
    }

    void tapPrize(GameObject g)
    {
        NGUITools.BringForward(g);
    }

}
