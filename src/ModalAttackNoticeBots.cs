/*
 * Reports, from a server reply, what happened to the player's base while away: raids won and lost,
 * ships, carbon and nanobots gained. It also offers to open the message log, upgrade nanobot
 * storage or collect. The constructor reads the counts from the reply and the cap and max-level
 * flag from level functions, then fills. The upgrade reply recomputes the cap and flag and fills
 * again.
 */
using System;

public class ModalAttackNoticeBots : Modal
{
    private ServerRequest _serverRequest;

    private int _ships;
    private int _wins;
    private int _losses;
    private int _bots;
    private int _carbon;
    private int _max;
    private int _upgrade;
    private int _rateShips;
    private int _rateWins;
    private int _rateLosses;
    private bool _isAtMax;

    private bool _firstFill = true;

    public ModalAttackNoticeBots(ServerRequest s)
    {
        _serverRequest = s;
        createVisual();
        _ships = Convert.ToInt32(s.parsed["ships"]);
        _wins = Convert.ToInt32(s.parsed["wins"]);
        _losses = Convert.ToInt32(s.parsed["losses"]);
        _bots = Convert.ToInt32(s.parsed["bots"]);
        _carbon = Convert.ToInt32(s.parsed["carbon"]);
        _rateWins = Convert.ToInt32(TypeSelect.select("level_functions", 34)["level_func"]);
        _rateLosses = Convert.ToInt32(TypeSelect.select("level_functions", 35)["level_func"]);
        _rateShips = Convert.ToInt32(TypeSelect.select("level_functions", 36)["level_func"]);
        _upgrade = Game.ME["nanobots"].first().getInt("upgrade");
        // The storage cap is the function named by quickStr(37), run at the current nanobot
        // upgrade level.
        _max = (int)Functions.run(quickStr(37), _upgrade);
        // Maxed once the upgrade level reaches the number stored in level function 41.
        _isAtMax = _upgrade >= Convert.ToInt32(TypeSelect.select("level_functions", 41)["level_func"]);
        fill();
    }

    public override void close()
    {
        base.close();
    }

    private void fill()
    {
        setText("raidsWonValue", _wins);
        setText("raidsLostValue", _losses);
        setText("shipsValue", _ships);
        setText("textModalUpgrade", Stringuistics.get("ModalAttackNoticeBots", "max_nanobot_storage", Convert.ToString(_max)));
        setText("textModalDescription", Stringuistics.get("ModalAttackNoticeBots", "base_got_raided_while_you_gone", Convert.ToString(_wins + _losses), Convert.ToString(_carbon)));
        setText("bigAmount", string.Empty + "+" + _bots + " Nanobots");
        setText("balanceValue", "x" + Game.ME.currency(10));
        // Buttons are wired only on the first fill; collect simply closes the modal.
        if (_firstFill)
        {
            setButton(tapFullLog, first("viewLogButton"), "button");
            setButton(tapUpgrade, first("upgradeButton"), "button");
            setButton(close, first("collectButton"), "button");
        }
        // Once maxed, the upgrade button is destroyed rather than hidden, and the null check
        // covers later fills after it is gone.
        if (_isAtMax)
        {
            var up = first("upgradeButton");
            if (up != null)
            {
                NGUITools.Destroy(up);
            }
        }
        _firstFill = false;
    }

    private void tapFullLog()
    {
        Game.CONTROLLER.modalLauncher.messages(true);
    }

    private void tapUpgrade()
    {
        Game.CONTROLLER.server.NanobotsUpgrade(delegate(ServerRequest s)
        {
            // Repeats the constructor's cap and max calculations using the upgrade level reread
            // from the model.
            _upgrade = Game.ME["nanobots"].first().getInt("upgrade");
            _max = (int)Functions.run(quickStr(37), _upgrade);
            _isAtMax = _upgrade >= Convert.ToInt32(TypeSelect.select("level_functions", 41)["level_func"]);
            fill();
        });
    }

}
