/*
 * Picks and shows a status line on the slot machine UI in response to machine events: load, spin
 * start, spin result and each payline shown. A message table is built from the defaults in the
 * constructor, plus any InformationMessagesData list, which is placed ahead of them. Each message
 * is filed under every ShowEvent flag it carries. When an event fires, TryShowMessage takes the
 * first ordered message whose condition passes, or else draws weighted random messages from a
 * shuffle bag until one passes. The chosen text then has its %TOKEN% placeholders filled from the
 * machine's last results and settings, and is written to one of two textboxes while the other is
 * hidden.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using URandom;

public class InformationMessages : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so the most recently awakened component is the one InformationMessagesData
    /// reaches.
    /// </summary>
    public static InformationMessages instance;
    /// <summary>
    /// Keyed by single ShowEvent flag values, not combinations; a message with several flags
    /// appears under each key. It is rebuilt from scratch by NewDataLoaded.
    /// </summary>
    public Dictionary<InformationMessage.ShowEvent, StateMessages> _messages { get; private set; }

    /// <summary>
    /// Raised once per message right after it is filed, so subscribers see the message after its
    /// secondary event has been merged into _showEvent.
    /// </summary>
    public Action<InformationMessages, InformationMessage> OnMessageProcess;
    /// <summary>
    /// Per-event holder: _list keeps insertion order and is searched first-match, while _bag yields
    /// weighted random picks.
    /// </summary>
    public class StateMessages
    {
        public List<InformationMessage> _list;
        public ShuffleBagCollection<InformationMessage> _bag;
        /// <summary>
        /// The random generator comes from the caller, so every bag shares the same source as
        /// Brain.instance.
        /// </summary>
        public StateMessages(NPack.MersenneTwister rnd)
        {
            _list = new List<InformationMessage>();
            _bag = new ShuffleBagCollection<InformationMessage>(rnd);
        }
    }
    
    /// <summary>
    /// Defaults are always appended after any loaded data, so loaded ordered messages are checked
    /// before these for the same event.
    /// </summary>
    private List<InformationMessage> _defaultMessages;
    
    /// <summary>
    /// The defaults are built in the constructor rather than Awake, so they exist before
    /// NewDataLoaded can run.
    /// </summary>
    public InformationMessages()
    {
        var list = new List<InformationMessage>();
        
        list.Add(new InformationMessage()
        {
            _text = "Playing [%MAX_LINES%] [%LINE_TYPE%] - Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnLoad,
            _storage = InformationMessage.Storage.ShuffleBag
        });
        
        // Shown on a no-win spin when the board's count of Hi_Scatter equals 2; _arg1 is a float
        // cast to int at check time.
        list.Add(new InformationMessage()
        {
            _text = "%LAST_WIN_PREFIX%3x %SCATTER% awards FREE SPINS!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsEqualTo,
            _arg1 = (float)2,
            _arg2 = SymbolValue.Hi_Scatter,
            _storage = InformationMessage.Storage.OrderedList
        });

        // GreaterThan 0 means at least one Hi_Wild is counted on the board.
        list.Add(new InformationMessage()
        {
            _text = "%LAST_WIN_PREFIX%%WILD% substitutes for other symbols!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NumberOfSymbolsGreaterThan,
            _arg1 = (float)0,
            _arg2 = SymbolValue.Hi_Wild,
            _storage = InformationMessage.Storage.OrderedList
        });

        list.Add(new InformationMessage()
        {
            _text = "%LAST_WIN_PREFIX%Spin to Win!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.BettingMax,
            _storage = InformationMessage.Storage.OrderedList
        });

        list.Add(new InformationMessage()
        {
            _text = "%LAST_WIN_PREFIX%Bigger Bets Level Up Faster!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.LevelUpPercentGreaterThan,
            _arg1 = .75f,
            _storage = InformationMessage.Storage.OrderedList
        });

        list.Add(new InformationMessage()
        {
            _text = "%LAST_WIN_PREFIX%Bet Big to Win Big!",
            _showEvent = InformationMessage.ShowEvent.OnNoWin,
            _condition = InformationMessage.Condition.NotBettingMax,
            _storage = InformationMessage.Storage.OrderedList
        });

        list.Add(new InformationMessage()
        {
            _text = "Bet Big! Win Big!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag
        });
        
        list.Add(new InformationMessage()
        {
            _text = "Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag
        });
        
        list.Add(new InformationMessage()
        {
            _text = "Final Free Spin - Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _condition = InformationMessage.Condition.FinalFreeSpin,
            _storage = InformationMessage.Storage.OrderedList
        });
        
        list.Add(new InformationMessage()
        {
            _text = "Playing [%MAX_LINES%] [%LINE_TYPE%] - Good Luck!",
            _showEvent = InformationMessage.ShowEvent.OnSpin,
            _storage = InformationMessage.Storage.ShuffleBag
        });
        
        // The whole text is replaced in FormatString by a sentence built from the free spins and
        // the payout of this payline.
        list.Add(new InformationMessage()
        {
            _text = "[%RESULT_FREE_SPINS_PAYLINE%]",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.WinAny,
            _arg2 = SymbolValue.Hi_Scatter,
            _storage = InformationMessage.Storage.OrderedList
        });
        
        list.Add(new InformationMessage()
        {
            _text = "YOU WON [%RESULT_MINIGAME_PLAYS%] FREE MINI-GAME PLAYS!",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.WinAny,
            _arg2 = SymbolValue.Hi_Bonus,
            _storage = InformationMessage.Storage.OrderedList
        });
        
        list.Add(new InformationMessage()
        {
            _text = "You WON Bonus Points!",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.WinAny,
            _arg2 = SymbolValue.Tournament_Symbol,
            _storage = InformationMessage.Storage.OrderedList
        });
        
        list.Add(new InformationMessage()
        {
            _text = "You WON %SYMBOL_NAME%!",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _condition = InformationMessage.Condition.WinAny,
            _arg2 = SymbolValue.Xp_Star,
            _storage = InformationMessage.Storage.OrderedList
        });
        
        // Has no condition, so it is the fallback for any payline that the earlier scatter-based
        // entries for the same events do not match.
        list.Add(new InformationMessage()
        {
            _text = "Win [%TOTAL_WIN_AMOUNT%]: [%MULTIPLIER_PREFIX%][%SYMBOL_COUNT%] of a Kind [%SYMBOL_NAME%] pays [%WIN_AMOUNT%][%RESULT_NUM_WAYS_SUFFIX%]",
            _showEvent = InformationMessage.ShowEvent.OnWin | InformationMessage.ShowEvent.OnWinFS,
            _storage = InformationMessage.Storage.OrderedList
        });
        

        // FreeSpinsWonGreaterThan 0 compares the last spin summary's _freeSpins, so it shows when
        // any free spins were won.
        list.Add(new InformationMessage()
        {
            _text = "You won [%RESULT_FREE_SPINS%] FREE SPINS!",
            _showEvent = InformationMessage.ShowEvent.OnStopAndWin | InformationMessage.ShowEvent.OnStopAndWinFS,
            _condition = InformationMessage.Condition.FreeSpinsWonGreaterThan,
            _arg1 = 0f,
            _storage = InformationMessage.Storage.OrderedList
        });

        _defaultMessages = list;
    }


    private SlotMachine _slotMachine;
    private UiManagerSlotMachine _slotMachineUi;
    
    /// <summary>
    /// Requires SlotMachine.instance to already be set, since it is dereferenced immediately.
    /// _messages is created here, so NewDataLoaded must not run before this Awake.
    /// </summary>
    void Awake()
    {
        instance = this;
        _messages = new Dictionary<InformationMessage.ShowEvent, StateMessages>();
        
        _slotMachine = SlotMachine.instance;
        _slotMachineUi = _slotMachine._uiManagerSlotMachine;
        
        _slotMachine.OnLoad += OnLoad;
        _slotMachine.OnEarlyLoad += OnEarlyLoad;
        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        _slotMachine.OnSpinStart += OnSpinStart;
    }
    
    /// <summary>
    /// Unsubscribes the same four handlers so the machine's events do not keep calling a destroyed
    /// component.
    /// </summary>
    void OnDestroy()
    {
        _slotMachine.OnLoad -= OnLoad;
        _slotMachine.OnEarlyLoad -= OnEarlyLoad;
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        _slotMachine.OnSpinStart -= OnSpinStart;
    }
    
    /// <summary>
    /// Resets the table to defaults only. Loaded data is added again only when an
    /// InformationMessagesData calls NewDataLoaded with itself.
    /// </summary>
    private void OnEarlyLoad()
    {
        NewDataLoaded(null);
    }

    /// <summary>
    /// The load message goes to the XPaysY box; every other event targets YouWonX.
    /// </summary>
    private void OnLoad()
    {
        TryShowMessage(InformationMessage.ShowEvent.OnLoad, TargetTextbox.XPaysY);
    }
    
    private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
    {
        // Any payout, free spins or minigame plays counts as a win. A win while free spinning
        // shows nothing here, and per-payline text comes through ShowPayline instead.
        if (summary._totalPayout > 0 || summary._freeSpins > 0 || summary._minigamePlays > 0)
        {
            if (!_slotMachine._model._isFreeSpinning)
            {
                TryShowMessage(InformationMessage.ShowEvent.OnStopAndWin, TargetTextbox.YouWonX);
            }
        }
        else
        {
            if (!_slotMachine._model._isFreeSpinning)
            {
                TryShowMessage(InformationMessage.ShowEvent.OnNoWin, TargetTextbox.YouWonX);
            }
            else
            {
                // no wins when free spinning
                TryShowMessage(InformationMessage.ShowEvent.OnNoWinFS, TargetTextbox.YouWonX);
            }
        }
    }

    private void OnSpinStart()
    {
        TryShowMessage(InformationMessage.ShowEvent.OnSpin, TargetTextbox.YouWonX);
    }
    
    public void ShowPayline(PaylineResult result)
    {
        // OnWin is used only when neither free spinning nor just finished free spinning, so the
        // payline shown right after free spins end still uses the OnWinFS set.
        if (!_slotMachine._model._isFreeSpinning && !_slotMachine._doneFreeSpinning)
        {
            TryShowMessage(InformationMessage.ShowEvent.OnWin, TargetTextbox.YouWonX, result);
        }
        else
        {
            TryShowMessage(InformationMessage.ShowEvent.OnWinFS, TargetTextbox.YouWonX, result);
        }
    }
    
    public void ShowOutOfCoins()
    {
        var str = string.Format("You're out of coins. Get more now!", _slotMachineUi._textHighlightColor);
        DoShowMessage(str, TargetTextbox.YouWonX);
    }
    
    /// <summary>
    /// Clears all events and refills them, with data messages first and defaults second. Passing
    /// null keeps only the defaults.
    /// </summary>
    public void NewDataLoaded(InformationMessagesData data)
    {
        _messages.Clear();
        if (data != null)
        {
            ProcessMessages(data._messages);
        }
        ProcessMessages(_defaultMessages);
    }
    
    private void ProcessMessages(List<InformationMessage> messages)
    {
        for (var i = 0; i < messages.Count; i++)
        {
            var msg = messages[i];
            
            // merge in special cases
            if (msg._secondaryShowEvent != InformationMessage.ShowEvent.OnLoad)
            {
                msg._showEvent |= msg._secondaryShowEvent;
            }
            
            AddMessageToStateMessages(msg);

            // Special cases that need to run sooner
            if (OnMessageProcess != null)
            {
                OnMessageProcess(this, msg);
            }
        }
    }
    
    /// <summary>
    /// Tests the message against every declared ShowEvent value. A value of zero can never match
    /// the bitwise test, so a message is filed only under non-zero flags it contains.
    /// </summary>
    private void AddMessageToStateMessages(InformationMessage msg)
    {
        foreach (InformationMessage.ShowEvent type in Enum.GetValues(typeof(InformationMessage.ShowEvent)))
        {
            if ((msg._showEvent & type) != 0)
            {
                StateMessages state;
                if (_messages.ContainsKey(type))
                {
                    state = _messages[type];
                }
                else
                {
                    // Each event's state is created lazily on its first message, so events with no
                    // messages have no key, and TryShowMessage returns null for them.
                    state = new StateMessages(Brain.instance._rnd._rand);
                    _messages.Add(type, state);
                }
                
                switch (msg._storage)
                {
                    case InformationMessage.Storage.OrderedList:
                        state._list.Add(msg);
                        break;
                    case InformationMessage.Storage.ShuffleBag:
                        // The bag is weighted by _weight, so a message with weight 2 is drawn
                        // about twice as often as one with weight 1.
                        state._bag.Add(msg, msg._weight);
                        break;
                    // Any other storage value leaves the message unfiled and never shown.
                    default:
                        break;
                }
            }
        }

    }

    private enum TargetTextbox
    {
        XPaysY,
        YouWonX
    }
    
    /// <summary>
    /// Returns the message that was shown, or null if nothing passed. The ordered list always takes
    /// priority over the bag; the arg, a PaylineResult for payline events, is passed to both the
    /// condition check and the formatting.
    /// </summary>
    private InformationMessage TryShowMessage(InformationMessage.ShowEvent ev, TargetTextbox target, object arg = null)
    {
        StateMessages evMsgs = null;
        if (_messages.ContainsKey(ev))
        {
            evMsgs = _messages[ev];
        }
        
        if (evMsgs == null)
        {
            return null;
        }

        // see if there are any ordered messages we can show based on conditions
        foreach (var msg in evMsgs._list)
        {
            if (CheckCondition(msg, arg))
            {
                FormatAndShowMessage(msg, target, arg);
                return msg;
            }
        }
        
        // Otherwise, show a message randomly by weights, but only the conditional messages
        var max = 40;
        if (evMsgs._bag.Size > 0)
        {
            // try a few draws of the bag to maybe get the right condition
            for (var i = 0; i < max; i++)
            {
                var msg = evMsgs._bag.Next();
                if (msg == null)
                {
                    // valid.. means there is none left in the bag, no reason to look anymore
                    break;
                }
                if (CheckCondition(msg, arg))
                {
                    FormatAndShowMessage(msg, target, arg);
                    return msg;
                }
            }
            // Reached after 40 failed draws or an emptied bag; nothing is shown and null is
            // returned.
            FC.Debug.LogError("Tried to show random message but failed.");
        }

        return null;
    }
    
    /// <summary>
    /// A message's own CheckCondition delegate, when set, overrides _condition entirely. Otherwise
    /// the enum picks a test reading machine, board, spin summary or experience state, with _arg1
    /// as the threshold, _arg2 as the symbol and _arg3 as an upper bound.
    /// </summary>
    private bool CheckCondition(InformationMessage msg, object arg)
    {
        if (msg.CheckCondition != null)
        {
            return msg.CheckCondition(arg);
        }

        switch (msg._condition)
        {
            case InformationMessage.Condition.None:
                return true;
                
            case InformationMessage.Condition.NotBettingMax:
                return !_slotMachine._model.IsMaxBetIndex();
                
            case InformationMessage.Condition.BettingMax:
                return _slotMachine._model.IsMaxBetIndex();
                
            case InformationMessage.Condition.FinalFreeSpin:
                return false;
                
            case InformationMessage.Condition.NumberOfFreeSpinsRemainingEqualTo:
                return false;
                
            case InformationMessage.Condition.NumberOfFreeSpinsRemainingGreaterThan:
                return false;
                
            // Uses the board's per-symbol totals. A symbol with no entry in _boardSymbols fails
            // all three comparisons, including LessThan.
            case InformationMessage.Condition.NumberOfSymbolsEqualTo:
            {
                var model = _slotMachine._symbolCollectionManager._model;
                // _arg1 is truncated to int, so 2.7 would compare as 2.
                if (model._boardSymbols.ContainsKey(msg._arg2) &&
                    model._boardSymbols[msg._arg2] == (int)msg._arg1)
                {
                    return true;
                }
                return false;
            }
            case InformationMessage.Condition.NumberOfSymbolsLessThan:
            {
                var model = _slotMachine._symbolCollectionManager._model;
                if (model._boardSymbols.ContainsKey(msg._arg2) &&
                    model._boardSymbols[msg._arg2] < (int)msg._arg1)
                {
                    return true;
                }
                
                return false;
            }
            case InformationMessage.Condition.NumberOfSymbolsGreaterThan:
            {
                var model = _slotMachine._symbolCollectionManager._model;
                if (model._boardSymbols.ContainsKey(msg._arg2) &&
                    model._boardSymbols[msg._arg2] > (int)msg._arg1)
                {
                    return true;
                }
                
                return false;
            }
            
            case InformationMessage.Condition.WinInARowNoMultipliers:
            {
                // returns whatever was won even if there is no multiplier (still showing last win)
                var paylineResult = arg as PaylineResult;
                if (paylineResult == null)
                {
                    return false;
                }
                if (paylineResult._match != PaylineResultMatchType.InARow)
                {
                    return false;
                }
                if (paylineResult._multiplier != 1)
                {
                    return false;
                }
                // SymbolValue.Invalid in _arg2 means any symbol; otherwise the payline's symbol
                // must equal it.
                if (msg._arg2 != SymbolValue.Invalid)
                {
                    return msg._arg2 == paylineResult._symbol;
                }
                return true;
            }

            case InformationMessage.Condition.WinInARowWithMultipliers:
            {
                // returns whatever was won if there is a multiplier (still showing last win)
                var paylineResult = arg as PaylineResult;
                if (paylineResult == null)
                {
                    return false;
                }
                if (paylineResult._match != PaylineResultMatchType.InARow)
                {
                    return false;
                }
                if (paylineResult._multiplier == 1)
                {
                    return false;
                }
                if (msg._arg2 != SymbolValue.Invalid)
                {
                    return msg._arg2 == paylineResult._symbol;
                }
                return true;
            }
            
            // Despite covering any symbol, this case only passes for PaylineResults with the
            // Scatter match type; the symbol filter via _arg2 then works as in the in-a-row cases.
            case InformationMessage.Condition.WinAny:
            {           
                var paylineResult = arg as PaylineResult;
                if (paylineResult == null)
                {
                    return false;
                }
                if (paylineResult._match != PaylineResultMatchType.Scatter)
                {
                    return false;
                }
                if (msg._arg2 != SymbolValue.Invalid)
                {
                    return msg._arg2 == paylineResult._symbol;
                }
                return true;
            }
            
            case InformationMessage.Condition.EndFreeSpins:
            {
                // Passes when free spinning with no spins counted as remaining, and otherwise
                // falls back to the _doneFreeSpinning flag.
                if (_slotMachine._model._isFreeSpinning)
                {
                    if (_slotMachine._prevNumFreeSpins <= 0) 
                    {
                        return true;
                    }
                }
                
                return _slotMachine._doneFreeSpinning;
            }

            case InformationMessage.Condition.PayoutGreaterThan:
            {
                // These three compare against the last spin summary, so a null
                // _lastSpinResultSummary would throw here.
                return _slotMachine._lastSpinResultSummary._totalPayout > msg._arg1;
            }
            
            case InformationMessage.Condition.FreeSpinsWonGreaterThan:
            {
                return _slotMachine._lastSpinResultSummary._freeSpins > msg._arg1;
            }
            
            case InformationMessage.Condition.BonusGamePlaysGreaterThan:
            {
                return _slotMachine._lastSpinResultSummary._minigamePlays > msg._arg1;
            }
            
            case InformationMessage.Condition.LevelUpPercentGreaterThan:
            {
                return ExpManager.instance._levelUpPercent > msg._arg1;
            }
            
            case InformationMessage.Condition.LevelUpPercentLessThan:
            {
                return ExpManager.instance._levelUpPercent < msg._arg1;
            }
            
            // Half-open range: with _arg1 0.5 and _arg3 0.75, a percent of 0.5 passes and 0.75
            // does not.
            case InformationMessage.Condition.LevelUpPercentInRange:
            {
                return (ExpManager.instance._levelUpPercent >= msg._arg1 && ExpManager.instance._levelUpPercent < msg._arg3);
            }
            
            // Counts _arg2 occurrences along the second index for each first index of the final
            // board, and passes as soon as any one count equals _arg1.
            case InformationMessage.Condition.NumberOfSymbolsPerReelsEqualTo:
            {
                var board = _slotMachine._symbolCollectionManager._model._finalBoard;

                for (int i = 0; i < board.GetLength(0); i++)
                {
                    int count = 0;
                    for (int j = 0; j < board.GetLength(1); j++)
                    {
                        var symbol = board[i, j]._symbolValue;
                        if (msg._arg2 == symbol)
                        {
                            count++;
                        }
                    }
                    if (count == (int)msg._arg1)
                    {
                        return true;
                    }
                }

                return false;
            }
            
            // Unlike the other per-reel cases, this passes only if every count is below _arg1. For
            // example, counts 1, 0 and 2 against 2 fail because of the third. An empty board
            // passes.
            case InformationMessage.Condition.NumberOfSymbolsPerReelsLessThan:
            {
                var board = _slotMachine._symbolCollectionManager._model._finalBoard;
                var fail = true;
                for (int i = 0; i < board.GetLength(0); i++)
                {
                    int count = 0;
                    for (int j = 0; j < board.GetLength(1); j++)
                    {
                        var symbol = board[i, j]._symbolValue;
                        if (msg._arg2 == symbol)
                        {
                            count++;
                        }
                    }
                    if (count >= (int)msg._arg1)
                    {
                        fail = false;
                    }
                }

                return fail;
            }
                
            case InformationMessage.Condition.NumberOfSymbolsPerReelsGreaterThan:
            {
                var board = _slotMachine._symbolCollectionManager._model._finalBoard;

                for (int i = 0; i < board.GetLength(0); i++)
                {
                    int count = 0;
                    for (int j = 0; j < board.GetLength(1); j++)
                    {
                        var symbol = board[i, j]._symbolValue;
                        if (msg._arg2 == symbol)
                        {
                            count++;
                        }
                    }
                    if (count > (int)msg._arg1)
                    {
                        return true;
                    }
                }

                return false;
            }
            
            // Passes if any single count falls in the range from _arg1 inclusive to _arg3
            // exclusive.
            case InformationMessage.Condition.NumberOfSymbolsPerReelsInRange:
            {
                var board = _slotMachine._symbolCollectionManager._model._finalBoard;

                for (int i = 0; i < board.GetLength(0); i++)
                {
                    int count = 0;
                    for (int j = 0; j < board.GetLength(1); j++)
                    {
                        var symbol = board[i, j]._symbolValue;
                        if (msg._arg2 == symbol)
                        {
                            count++;
                        }
                    }
                    if (count >= (int)msg._arg1 && count < (int)msg._arg3)
                    {
                        return true;
                    }
                }

                return false;
            }
            default:
                // Unknown conditions are logged and treated as not met, so the message is skipped.
                FC.Debug.LogError("Condition type not supported " + msg._condition);
                return false;
        }
    }
    
    private void FormatAndShowMessage(InformationMessage msg, TargetTextbox target, object arg)
    {
        var str = FormatString(msg, arg);
        DoShowMessage(str, target);
    }
    
    /// <summary>
    /// Replaces placeholders in a fixed order and then strips square brackets. Tokens whose data is
    /// absent keep their percent signs; for example, %RESULT_NUM_PAYLINES% stays when
    /// _lastPaylineResults is null.
    /// </summary>
    private string FormatString(InformationMessage msg, object arg)
    {
        string str = msg._text;
        // Payline tokens are filled only for messages tagged OnWin or OnWinFS that are given a
        // PaylineResult.
        if (((msg._showEvent & InformationMessage.ShowEvent.OnWin) != 0 || (msg._showEvent & InformationMessage.ShowEvent.OnWinFS) != 0))
        {
            var paylineResult = arg as PaylineResult;
            if (paylineResult != null)
            {
                // Builds a sentence that still holds %RESULT_FREE_SPINS% and %WIN_AMOUNT%, which
                // are filled by the later steps. For example, 10 free spins with a payOut of 5 on
                // a bet of 50 gives "You won 10 FREE SPINS and 250 COINS!".
                if (str.Contains("[%RESULT_FREE_SPINS_PAYLINE%]"))
                {
                    var freeSpinsStr = "You won ";
                    if (_slotMachine._lastSpinResultSummary != null)
                    {
                        var andNeeded = false;
                        if (_slotMachine._lastSpinResultSummary._freeSpins > 0)
                        {
                            andNeeded = true;
                            freeSpinsStr += "%RESULT_FREE_SPINS% FREE SPINS";
                        }
                        if (paylineResult._payOut > 0)
                        {
                            if (andNeeded)
                            {
                                freeSpinsStr += " and ";
                            }
                            var currencyStr = " COINS";
                            // During free spins in the Guam-style tournament mode the amount is
                            // labelled DIAMONDS and scaled by the tournament ratio below.
                            if (TournamentDataManager.instance.GuamStyleTournamentPoints() && _slotMachine._model._isFreeSpinning)
                            {
                                currencyStr = " DIAMONDS";
                            }
                            freeSpinsStr += "%WIN_AMOUNT%" + currencyStr;
                        }
                        freeSpinsStr += "!";
                    }
                    str = freeSpinsStr;
                }

                if (TournamentDataManager.instance.GuamStyleTournamentPoints() && _slotMachine._model._isFreeSpinning)
                {
                    // The win amount is payOut times the last bet, multiplied by the tournament
                    // ratio, with N0 grouping; for example, 5 × 500 × 2 gives "5,000".
                    str = str.Replace("%WIN_AMOUNT%", (((paylineResult._payOut * _slotMachine._model._lastBetAmount) * (TournamentDataManager.instance.GetTournamentPointsRatioGuam()))).ToString("N0"));
                }
                else
                {
                    str = str.Replace("%WIN_AMOUNT%", (((paylineResult._payOut * _slotMachine._model._lastBetAmount))).ToString("N0"));
                }

                str = str.Replace("%PAYOUT%", paylineResult._payOut.ToString("N0"));
                str = str.Replace("%MULTIPLIER%", paylineResult._multiplier.ToString());
                str = str.Replace("%SYMBOL_COUNT%", paylineResult._count.ToString());
                
                if (_slotMachine._model._themeConfig._use1024Paylines)
                {
                    // In ways mode, an _accumulate of 3 yields " on 3 Ways", while 1 or less
                    // yields nothing.
                    var numWays = paylineResult._accumulate;
                    var ways = numWays > 1 ? string.Format(" on {0} Way", numWays) + (numWays > 1 ? "s" : string.Empty) : string.Empty;
                    str = str.Replace("%RESULT_NUM_WAYS_SUFFIX%", ways);
                }
                else
                {
                    str = str.Replace("%RESULT_NUM_WAYS_SUFFIX%", string.Empty);
                }
                
                // Group matches read "ANY " plus the group name instead of a single symbol name.
                if (paylineResult._isGroupMatch)
                {
                    str = str.Replace("%SYMBOL_NAME%", "ANY " + paylineResult._groupName);
                }
                else
                {
                    str = str.Replace("%SYMBOL_NAME%", GetSymbolName(paylineResult._symbol));
                }
                
                // Only multipliers above 1 get a prefix; a multiplier of 3 gives "3x ".
                var multiplierStr = paylineResult._multiplier > 1 ? string.Format("{0}x ", paylineResult._multiplier) : string.Empty;
                str = str.Replace("%MULTIPLIER_PREFIX%", multiplierStr);
            }
        }
 
        if (_slotMachine._lastSpinResultSummary != null)
        {
            if (_slotMachine._lastSpinResultSummary._freeSpinsPaylines != null && _slotMachine._lastSpinResultSummary._freeSpinsPaylines.Count > 0)
            {
                // The scatter count is taken from the first free spins payline only.
                str = str.Replace("%SCATTER_NUM%", _slotMachine._lastSpinResultSummary._freeSpinsPaylines[0]._count.ToString());
            }
            str = str.Replace("%TOTAL_WIN_AMOUNT%", _slotMachine._lastSpinResultSummary._totalPayout.ToString("N0"));
            str = str.Replace("%RESULT_FREE_SPINS%", _slotMachine._lastSpinResultSummary._freeSpins.ToString());
            str = str.Replace("%RESULT_MINIGAME_PLAYS%", _slotMachine._lastSpinResultSummary._minigamePlays.ToString());
        }
        
        if (_slotMachine._lastWinResultSummary != null)
        {
            // The inserted prefix has its own token, which the next line fills, so these two
            // replacements must stay in this order.
            str = str.Replace("%LAST_WIN_PREFIX%", "Last Win [%LAST_WIN_AMOUNT%]: ");
            str = str.Replace("%LAST_WIN_AMOUNT%", _slotMachine._lastWinResultSummary._totalPayout.ToString("N0"));
        }
        else
        {
            str = str.Replace("%LAST_WIN_PREFIX%", string.Empty);
        }
        
        if (_slotMachine._lastPaylineResults != null)
        {
            str = str.Replace("%RESULT_NUM_PAYLINES%", _slotMachine._lastPaylineResults.Count.ToString("N0"));
        }
        
        // While a spin is in progress, its payout is subtracted from the free spin total. For
        // example, 1,200 accumulated with 200 from the current spin shows "1,000".
        str = str.Replace("%FREE_SPINS_WIN_AMOUNT%", ((_slotMachine._model._freeSpinPayout - (_slotMachine._isSpinning ? _slotMachine._model._currentSpinResultSummary._totalPayout : 0))).ToString("N0"));
        str = str.Replace("%FREE_SPINS_LAST_WIN_AMOUNT%", (_slotMachine._lastFreeSpinPayout).ToString("N0"));
        // Shows one more than _prevNumFreeSpins.
        str = str.Replace("%FREE_SPINS%", (_slotMachine._prevNumFreeSpins + 1).ToString());
        
        // Generic replace
        str = str.Replace("%THEME_NAME%", _slotMachine._themeConfig._name);
        // Falls back to SCATTER, WILD or BONUS when the model has no name, and always uppercases
        // the result.
        str = str.Replace("%SCATTER%", GetSymbolName(SymbolValue.Hi_Scatter, "SCATTER").ToUpper());
        str = str.Replace("%WILD%", GetSymbolName(SymbolValue.Hi_Wild, "WILD").ToUpper());
        str = str.Replace("%BONUS%", GetSymbolName(SymbolValue.Hi_Bonus, "BONUS").ToUpper());
        
        // Lines
        if (_slotMachine._themeConfig._use1024Paylines)
        {
            // Ways mode reports 243 when _reelConfigId is 0 and 1024 for any other value.
            var numLines = (int) _slotMachine._themeConfig._reelConfigId == 0 ? 243 : 1024;
            str = str.Replace("%LINE_TYPE%", "ways");
            str = str.Replace("%MAX_LINES%", numLines.ToString());
        }
        else
        {
            // Line mode picks the singular "line" for exactly one payline.
            str = str.Replace("%LINE_TYPE%", _slotMachine._spinResolver._numPayLines == 1 ? "line" : "lines");
            str = str.Replace("%MAX_LINES%", _slotMachine._spinResolver._numPayLines.ToString());
        }

        // Mechs
        if (str.Contains("%MECH_REWARD%") && msg._data != string.Empty)
        {
            var name = string.Empty;
            var cm = _slotMachine._model.GetCustomMechanics(msg._data);
            if (cm != null)
            {
                name = cm.RewardLiteral();
            }
            str = str.Replace("%MECH_REWARD%", name);
        }
        
        // whatever is still left set to FALSE, remove the brackets
        str = str.Replace("[", string.Empty);
        str = str.Replace("]", string.Empty);
        
        return str;
    }
    
    /// <summary>
    /// The two textboxes are exclusive: the target is activated with the new text and the other is
    /// deactivated.
    /// </summary>
    private void DoShowMessage(string input, TargetTextbox target)
    {
        var visible = target == TargetTextbox.XPaysY ? _slotMachineUi._xPaysY : _slotMachineUi._youWonX;
        var invisible = target == TargetTextbox.XPaysY ? _slotMachineUi._youWonX : _slotMachineUi._xPaysY;
        visible.text = input;
        visible.gameObject.SetActive(true);
        invisible.gameObject.SetActive(false);
    }

    /// <summary>
    /// Xp_Star and Tournament_Symbol get fixed names before the model lookup, which falls back to
    /// defaultValue.
    /// </summary>
    private string GetSymbolName(SymbolValue symbolValue, string defaultValue = "")
    {
        if (symbolValue == SymbolValue.Xp_Star)
        {
            return "Bonus Experience";
        }
        if (symbolValue == SymbolValue.Tournament_Symbol)
        {
            return "Tournament Points";
        }
        return _slotMachine._symbolCollectionManager._model.GetNameForSymbolIdSafe(symbolValue, defaultValue);
    }
}
