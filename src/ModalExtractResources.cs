/*
 * Builds a modal for one extractor row. The left side lists that row's payout amounts and an
 * instant-extract price, and the right tray lists the modules of type 6 with their extraction
 * times. Every time shown comes from getModuleExtractTime, which combines the sum of the
 * extractor's payout_ml JSON with a module's upgrade level run through its type's impact1_func
 * formula. Idle modules are ordered fastest first by putByOrder, and busy ones follow them.
 * Picking a module calls ExtractionBegin, confirming the instant option calls ExtractionInstant,
 * and extractCallback closes the modal on either server reply.
 */
using UnityEngine;
using MiniJSON;

public class ModalExtractResources : Modal
{
    /// <summary>
    /// Source of the payout_ml JSON whose summed amount drives every time and cost on this screen.
    /// </summary>
    private ParadigmRow _extractor;

    /*
    =================================================================
   PUBLIC
    =================================================================
    */

    public ModalExtractResources( ParadigmRow extractor)
    {
        // createVisual has to run before the set... calls, because they look up child objects of
        // the built visual by name.
        createVisual();

        // Assigned before the setters because the top-left and mid-left boxes read this row's
        // payout.
        _extractor = extractor;

        setTopLeftBox();
        setMidLeftBox();
        setBottomLeft();
        setRightTray();

        // added to accomodate mandatory instant reward
        disableCloseButton();
    }

    /*
    =================================================================
   PRIVATE
    =================================================================
    */

    private ParadigmRowSet getModules()
    {
        ParadigmRowSet result = Game.ME["modules"].where("type", 6, "=");
        return result;
    }

    private ParadigmRow getFastestModule()
    {
        ParadigmRowSet modules = getModules();

        // With no modules there is no fastest one, so null is returned.
        if ( modules.count == 0 ) return null;

        ParadigmRow result = modules.first();

        foreach ( ParadigmRow module in modules )
        {
            // Strict less-than keeps the earlier row on ties, so times 120, 60, 60 pick the second
            // row; each comparison recomputes both times.
            if ( getModuleExtractTime(module) < getModuleExtractTime(result) )
            {
                result = module;
            }
        }

        return result;
    }

    private ParadigmRow getFastestModule( System.Collections.Generic.List<ParadigmRow> rowSet )
    {
        if ( rowSet.Count == 0 ) return null;
        
        ParadigmRow result = rowSet[0];

        foreach ( ParadigmRow row in rowSet)
        {
            if ( getModuleExtractTime( row ) < getModuleExtractTime( result ) )
            {
                result = row;
            }
        }

        return result;
    }

    private float getModuleExtractTime( ParadigmRow module )
    {
        int level               = System.Convert.ToInt32( module["upgrade"] );
        string extractFormula   = System.Convert.ToString( module.type()["impact1_func"] );
        // The total comes from the modal's extractor, not the module, so all modules are timed
        // against the same amount and differ only by level and formula.
        float totalExtract      = System.Convert.ToSingle( getPayoutSum() );

        // Functions.run evaluates the type's formula with the upgrade level as its only argument,
        // giving the amount extracted per hour.
        float extractPerHour    = Functions.run( extractFormula, new object[]{ level } );

        // Seconds to extract the whole payout: a sum of 50 at 100 per hour gives 50 * 3600 / 100 =
        // 1800. An empty payout gives 0, and a formula result of 0 makes the float division yield
        // Infinity (NaN if the sum is also 0) rather than throw.
        return totalExtract * 3600 / extractPerHour;
    }

    private int getPayoutSum()
    {
        System.Collections.IDictionary d = getPayout();
        System.Collections.Generic.Dictionary<string, object> d2 = d as System.Collections.Generic.Dictionary<string, object>;

        int result = 0;

        // Every value is added regardless of its key, so entries of 30 and 20 sum to 50.
        foreach (System.Collections.Generic.KeyValuePair<string, object> kvp in d2)
        {
            result += System.Convert.ToInt32( kvp.Value );
        }

        return result;
    }

    private System.Collections.IDictionary getPayout()
    {
        // A missing payout_ml gives an empty dictionary, so the sum is 0 and the top-left box gets
        // no chicklets.
        if ( _extractor["payout_ml"] == null) return new System.Collections.Generic.Dictionary<string,object>();

        string payoutMl = System.Convert.ToString(_extractor["payout_ml"]);

        // MiniJSON returns JSON objects as Dictionary<string,object>; the as-cast gives null for
        // any other root.
        System.Collections.IDictionary d = Json.Deserialize( payoutMl ) as System.Collections.Generic.Dictionary<string,object>;
        
        return d;
    }

    private int getSkipCost()
    {
        ParadigmRow fastestModule = getFastestModule();
        // The time is truncated to whole seconds before pricing; setMidLeftBox does the same
        // computation, so the button price and the confirmation price match.
        int skipCost = Functions.skipCost(System.Convert.ToInt32( getModuleExtractTime(fastestModule) ) );

        return skipCost;
    }

    private void setTopLeftBox()
    {
        GameObject topLeftBox = first("topLeftBox");
        GameObject trayV = first("sharedTrayV", topLeftBox);

        System.Collections.Generic.Dictionary<string,object> d2 = getPayout() as System.Collections.Generic.Dictionary<string,object>;

        // One icon chicklet per payout entry, showing the amount as text and the key's currency
        // icon, in the dictionary's enumeration order.
        foreach (System.Collections.Generic.KeyValuePair<string, object> kvp in d2)
        {
            GameObject chicklet     = Helpers.resourceLoad("ui/shared/sharedIconWidget");
            GameObject table        = trayV.GetComponentInChildren<UIGrid>().gameObject;
            GameObject result       = NGUITools.AddChild(table, chicklet);

            tray2AddChicklet(trayV, result);

            string value            = System.Convert.ToString(kvp.Value);

            setText("textChickletValue", value, result);

            GameObject icon         = first("icon", result);
            
            icon.GetComponent<UISprite>().spriteName = currencyIcon(kvp.Key);


        }
    }

    private void setMidLeftBox()
    {
        GameObject midLeftBox   = first("midLeftBox");
        
        ParadigmRow fastestModule   = getFastestModule();
        // Priced in BUX; the orange button opens a confirmation instead of extracting at once.
        int skipCost                = Functions.skipCost( System.Convert.ToInt32( getModuleExtractTime(fastestModule) ) );
        string skipCostString = System.Convert.ToString(skipCost);


        GameObject widget           = first("sharedIconWidget", midLeftBox);
        setText("textModalCost", skipCostString, widget);

        int e1                      = (int)Constants.CURRENCY.BUX;
        GameObject icon             = first("icon", widget);
        icon.GetComponent<UISprite>().spriteName = currencyIcon( e1 );
        
        GameObject button           = first("sharedOrangeButton", midLeftBox);
        setButton( instantExtractAsk, button );
    }

    private void instantExtractAsk()
    {
        // ModalGeneral closes itself on any button click before running the callback, so Cancel
        // works without a callback of its own.
        ModalGeneralButton yes      = new ModalGeneralButton("Confirm", instandExtractConfirmed, "orange");
        ModalGeneralButton no       = new ModalGeneralButton("Cancel", null );
        System.Collections.Generic.List<ModalGeneralButton> bottomButtons      = new System.Collections.Generic.List<ModalGeneralButton>();
        bottomButtons.Add( yes );
        bottomButtons.Add( no );

        string mainMessage          = "Are you sure you want to extract the resources instantly?";   
        int skipCost                = getSkipCost();
        // Passing a cost puts ModalGeneral in its cost layout, which shows this price beside the
        // current BUX amount.
        CurrencyAmount cost         = new CurrencyAmount ((int)Constants.CURRENCY.BUX, skipCost);

        ModalGeneral modalGeneral   = Game.CONTROLLER.modalLauncher.general( mainMessage, bottomButtons, cost );

        no.callback = ( GameObject go ) =>
        {
            modalGeneral.close();
        };
    }

    private void instandExtractConfirmed()
    {
        Game.CONTROLLER.server.ExtractionInstant( extractCallback );
    }

    private void setBottomLeft()
    {
        GameObject bottomLeft   = first("bottomLeftBox");
        GameObject button       = first("sharedGreyButton", bottomLeft);
        
        setButton( exitButtonClicked, button );
    }

    private void exitButtonClicked()
    {
        close();
    }

    private void setRightTray()
    {
        if ( getModules().count == 0 ) return;

        GameObject trayParent               = first("extractorTrayVertical");
        GameObject trayContainer            = first("container", trayParent);
        GameObject table                    = first("table", trayContainer);

        ParadigmRowSet       modules        = getModules();

        // Sorting by upgrade first fixes the order of modules with equal times, since putByOrder's
        // strict comparison favors the earlier row.
        System.Collections.Generic.List<ParadigmRow> sortedModules    = modules.sort("upgrade", true);

        // This is a New list, it will be the sorted ps_extractor values
        System.Collections.Generic.List<ParadigmRow> finalModuleList   = new System.Collections.Generic.List<ParadigmRow>();

        // The new list's order will be modified by the speed of extraction (controlled by farm module upgrade level)
        putByOrder( finalModuleList, sortedModules );

        // busy modules are appended after the idle ones
         foreach ( ParadigmRow extractor in modules )
        {
            // Busy here means only a nonzero ex_time_start; cons_start is ignored for ordering,
            // though fillExtractorChicklet also treats it as busy.
            if ( System.Convert.ToInt32( extractor["ex_time_start"] ) != 0 ) finalModuleList.Add( extractor );
        }

        GameObject trayBars                 = first("extractorTrayV");

        tray2CreateChicklets( finalModuleList, "chickletExtractResources", fillExtractorChicklet, trayBars );
    }

    private void fillExtractorChicklet( GameObject chicklet, ParadigmRow row )
    {
        int currentLevel        = System.Convert.ToInt32( row["upgrade"] );
        int upgLevel            = currentLevel + 1;
        string upgLevelString   = "Level " + currentLevel + " ";

        string typeName         = System.Convert.ToString( row.type()["name"] );

        GameObject background   = first ("background", chicklet);

        // restores visible title on each chicklet
        setText("textChickletLevel", upgLevelString + typeName, background);

        GameObject button       = first ("sharedGreyButton", chicklet );
        // The lambda captures this row, so each chicklet's button acts on its own module.
        setButton( () => extractNowClicked(row), button );

        string flatIcon         = System.Convert.ToString( row.type()["flat"] );
        GameObject extractIconI = first("extracterIcon", background);
        extractIconI.GetComponent<UISprite>().spriteName = flatIcon;


        string timeIcon         = "time";
        GameObject widget       = first ("sharedIconWidget", chicklet);
        GameObject timeIconI    = first("icon", widget);
        timeIconI.GetComponent<UISprite>().spriteName = timeIcon;

        // "Busy!" is written first and stays only for busy rows; idle rows overwrite it with their
        // time below.
        setText("textChickletBusy", "Busy!", widget);

        object extractStart     = row["ex_time_start"];
        object consumerStart    = row["cons_start"];

        // A positive ex_time_start or cons_start removes the button, so only idle modules can
        // start an extraction.
        if ( System.Convert.ToInt32( extractStart ) > 0 || System.Convert.ToInt32( consumerStart ) > 0 )
        {
            UnityEngine.Object.Destroy(button);
        }
        else
        {
            float extractSeconds    = getModuleExtractTime(row);

            string humanTime        = Helpers.TimeToHuman( extractSeconds );

            setText("textChickletBusy", humanTime, widget );
        }

    }

    private void putByOrder( System.Collections.IList targetList, System.Collections.IList sourceList )
    {
        // take out every row from list B (source) and put the pieces into A (target) in the correct order
        System.Collections.Generic.List<ParadigmRow> source = new System.Collections.Generic.List<ParadigmRow>();

        foreach ( ParadigmRow row in sourceList )
        {
            // Only rows with ex_time_start of 0 are copied, so busy rows never enter the target
            // here.
            if ( System.Convert.ToInt32( row["ex_time_start"] ) == 0 )  source.Add( row );
        }

        int total = source.Count;

        // find the next fastest object in the source list, put that into targetList, remove it from the source list
        for ( int i = 0 ; i < total ; ++i )
        {
            ParadigmRow temp = getFastestModule( source );
            targetList.Add( temp );
            source.Remove( temp );
        }
    }

    private void extractNowClicked( ParadigmRow extractor )
    {
        Game.CONTROLLER.server.ExtractionBegin( extractor, extractCallback );
    }

    private void extractCallback( ServerRequest s )
    {
        close();
    }

    private void disableCloseButton()
    {
        // With the corner close button hidden, the grey exit button and the two extraction paths
        // are what close this modal.
        GameObject background               = first("sharedBackgroundLarge");
        GameObject button                   = first("sharedCloseButton", background);

        button.SetActive(false);
    }
}
