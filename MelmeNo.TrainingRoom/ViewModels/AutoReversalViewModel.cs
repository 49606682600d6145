/*
 * Runs a worker loop that polls game memory for the chosen player's animation script and interrupt
 * frame. When that script marks a block or a hit (each switchable), it waits for the interrupt
 * frame to enter a window set by the timeline length and Lenience, then replays the timeline's
 * inputs one frame at a time. ToggleAutoReversal starts the loop only while the timeline is
 * enabled, and the loop ends on its first pass after the timeline is disabled. Playback stops
 * early if the interrupt frame rises, and always finishes by waiting Lenience frames and then
 * releasing the player's keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using MelmeNo.Common.Utilities;
using MelmeNo.Input.Utilities;
using MelmeNo.TrainingRoom.Utilities;

namespace MelmeNo.TrainingRoom.ViewModels
{
    public class AutoReversalViewModel : PluginViewModel
    {
        private static readonly Int32[] IdleScripts = new[]
        {
            0,
            1,
            2,
            3
        };

        /// <summary>
        /// Animation script values that count as a block when ReversalOnBlock is set;
        /// TriggerOnBlock tests membership.
        /// </summary>
        private static readonly Int32[] BlockScripts = new[]
        {
            64,
            65,
            66,
            67,
            68,
            69,
            70,
            71,
            72,
            73,
            74,
            75,
            76
        };

        /// <summary>
        /// Animation script values that count as being hit when ReversalOnDamage is set;
        /// TriggerOnDamage tests membership.
        /// </summary>
        private static readonly Int32[] DamageScripts = new[]
        {
            128,
            129,
            130,
            131,
            132,
            133,
            134,
            135,
            136,
            137,
            138,
            139,
            140,
            141,
            142,
            143,
            144,
            145
        };

        /// <summary>
        /// Interrupt frame last read for the player, written by the reversal thread and compared
        /// with each fresh read during playback.
        /// </summary>
        private Int32 _interrupt;
        /// <summary>
        /// Frames of slack: bounds the interrupt window on both sides and is the extra wait before
        /// the keys are released.
        /// </summary>
        private Int64 _lenience;
        private PlayerNumber _playerNumber;
        private Boolean _reversalOnBlock;
        private Boolean _reversalOnDamage;
        private Boolean _reversalOnIdle;
        /// <summary>
        /// Memory reader used by the reversal thread; ToggleAutoReversal replaces it with a fresh,
        /// initialized one before each start.
        /// </summary>
        private SF4Memory _sf4Memory;
        private TimeLineViewModel _timeLineViewModel;
        /// <summary>
        /// The running loop, if any; ToggleAutoReversal starts no second one beside it.
        /// </summary>
        private Thread _reversalThread;

        public Boolean ReversalOnIdle
        {
            get { return _reversalOnIdle; }
            set 
            {
                if (value.Equals(_reversalOnIdle)) return;
                _reversalOnIdle = value;
                NotifyOfPropertyChange(() => ReversalOnIdle);
            }
        }

        public Boolean ReversalOnBlock
        {
            get { return _reversalOnBlock; }
            set 
            {
                if (value.Equals(_reversalOnBlock)) return;
                _reversalOnBlock = value;
                NotifyOfPropertyChange(() => ReversalOnBlock);
            }
        }

        public Boolean ReversalOnDamage
        {
            get { return _reversalOnDamage; }
            set 
            {
                if (value.Equals(_reversalOnDamage)) return;
                _reversalOnDamage = value;
                NotifyOfPropertyChange(() => ReversalOnDamage);
            }
        }

        public long Lenience
        {
            get { return _lenience; }
            set
            {
                if (value == _lenience) return;
                _lenience = value;
                NotifyOfPropertyChange(() => Lenience);
            }
        }

        public TimeLineViewModel TimeLineViewModel
        {
            get { return _timeLineViewModel; }
            set 
            {
                if (Equals(value, _timeLineViewModel)) return;
                _timeLineViewModel = value;
                NotifyOfPropertyChange(() => TimeLineViewModel);
            }
        }

        /// <summary>
        /// Only this class sets it, so the view can show it but not change it.
        /// </summary>
        public Int32 Interrupt
        {
            get { return _interrupt; }
            private set 
            {
                if (value == _interrupt) return;
                _interrupt = value;
                NotifyOfPropertyChange(() => Interrupt);
            }
        }

        public PlayerNumber PlayerNumber
        {
            get { return _playerNumber; }
            set 
            {
                if (value == _playerNumber) return;
                _playerNumber = value;
                NotifyOfPropertyChange(() => PlayerNumber);
            }
        }

        /// <summary>
        /// Builds the thread without starting it; ToggleAutoReversal starts it. A background
        /// thread, so it does not keep the program alive once its window is closed.
        /// </summary>
        private Thread RunAutoReversal()
        {
            return new Thread(DoReversalLoop) { IsBackground = true };
        }

        /// <summary>
        /// Re-checks TimeLineViewModel.Enabled only between reversals, so turning it off
        /// mid-playback lets the current reversal finish first.
        /// </summary>
        private void DoReversalLoop()
        {
            while (TimeLineViewModel.Enabled)
            {
                Interrupt = _sf4Memory.GetInterruptFrame((Int32)PlayerNumber);
                var playerAnimation = (Int32)_sf4Memory.GetAnimationScript((Int32)PlayerNumber);
                
                // Short-circuit evaluation means a block match skips the damage check, so only one
                // trigger message is logged per pass. An empty timeline has nothing to play.
                if (TimeLineViewModel.TimeLineItems.Any() && (TriggerOnBlock(playerAnimation) || TriggerOnDamage(playerAnimation)))
                {
                    Console.WriteLine("Waiting for interrupt");
                    // Waits until Lenience < Interrupt < total WaitFrames + Lenience; for example,
                    // with items totalling 10 frames and Lenience 2, playback starts once
                    // Interrupt is between 3 and 11.
                    while (Interrupt >= TimeLineViewModel.TimeLineItems.Sum(item => item.WaitFrames) + Lenience
                        || Interrupt <= Lenience)
                    {
                        GameViewModel.WaitForFrames(1);
                        Interrupt = _sf4Memory.GetInterruptFrame((Int32)PlayerNumber);
                        Console.WriteLine("Interrupt {0}", Interrupt);
                    }

                    // Copies the items into a queue so the countdown helper can take them in
                    // order; the first item is dequeued and its countdown primed below.
                    var timelineQueue = new Queue<TimeLineItemViewModel>();
                    TimeLineViewModel.TimeLineItems.Apply(timelineQueue.Enqueue);
                    var totalFrames = (UInt32) timelineQueue.Sum(t => t.WaitFrames);
                    var item = timelineQueue.Dequeue();
                    var frameCountdown = item.WaitFrames;
                                        
                    // Runs one pass per frame across the summed WaitFrames of all items, sending
                    // the current item's input state every frame.
                    for (var i = 0; i < totalFrames; i++)
                    {
                        TimeLineUtilities.CalculateTimeLineItemCountdown(ref frameCountdown, timelineQueue, ref item);

                        GameViewModel.SendPlayerInput((Int32)PlayerNumber, item.InputItemViewModel.InputItem.InputCommandState);
                        // The cue sounds only while the countdown still equals the item's full
                        // WaitFrames, which marks the first frame spent on that item.
                        if (item.InputItemViewModel.PlaySound && item.WaitFrames == frameCountdown)
                        {
                            var inputs = item.InputItemViewModel.InputItem.Inputs;
                            // An item with neither a direction nor a button gets the wait cue;
                            // otherwise the button and direction cues are chosen separately, so an
                            // item with both plays both.
                            if (!inputs.Intersect(InputResolver.Directions).Any() && !inputs.Intersect(InputResolver.Buttons).Any())
                            {
                                Roadie.Instance.PlaySound("play s_wait from 0");
                            }
                            else
                            {
                                if (inputs.Intersect(InputResolver.Buttons).Any())
                                {
                                    Roadie.Instance.PlaySound("play s_pre_but from 0");
                                }

                                if (inputs.Intersect(InputResolver.Directions).Any())
                                {
                                    Roadie.Instance.PlaySound("play s_pre_dir from 0");
                                }
                            }

                            Console.WriteLine("Inputs {0}", inputs);
                        }
                        Console.WriteLine("Frame Countdown {0}", frameCountdown);
                        frameCountdown--;
                        GameViewModel.WaitForFrames(1);
                        var newInterrupt = _sf4Memory.GetInterruptFrame((Int32)PlayerNumber);
                        // A rising interrupt frame means a new move has started, so the remaining
                        // inputs are dropped.
                        if (Interrupt < newInterrupt)
                        {
                            Console.WriteLine("Interrupt reset by new move");
                            break;
                        }

                        // Keeping the latest value lets the next frame detect a rise relative to
                        // this one.
                        Interrupt = newInterrupt;
                    }
                    
                    // Holds the last sent input for Lenience more frames before the keys are
                    // released.
                    GameViewModel.WaitForFrames((UInt32) Lenience);
                    GameViewModel.ReleasePlayerKeys((Int32) PlayerNumber);
                }
            }
        }

        private Boolean TriggerOnBlock(Int32 playerAnimation)
        {
            // Both the switch and the script must match; with ReversalOnBlock off this is false
            // for any script.
            var result = ReversalOnBlock && BlockScripts.Contains(playerAnimation);
            if (result)
            {
                Console.WriteLine("Block trigger");
            }
            return result;
        }

        private Boolean TriggerOnDamage(Int32 playerAnimation)
        {
            // Same rule as TriggerOnBlock, using ReversalOnDamage and DamageScripts.
            var result = ReversalOnDamage && DamageScripts.Contains(playerAnimation);
            if (result)
            {
                Console.WriteLine("Damage trigger");
            }
            return result;
        }

        public void ToggleAutoReversal()
        {
            // Nothing starts while the timeline is disabled, so the timeline must be enabled
            // before this is called, nor while the loop still runs.
            if (TimeLineViewModel.Enabled && (_reversalThread == null || !_reversalThread.IsAlive))
            {
                _sf4Memory = new SF4Memory();
                _sf4Memory.InitializeMemory();
                _reversalThread = RunAutoReversal();
                _reversalThread.Start();
            }
        }

        /// <summary>
        /// Defaults to player two, reversal on hit but not on block, and a disabled timeline so no
        /// loop runs until the user enables it and toggles.
        /// </summary>
        public AutoReversalViewModel(IWindowManager windowManager, IEventAggregator events, GameViewModel gameViewModel) : base(events, gameViewModel)
        {
            DisplayName = Application.Current.TryFindResource("AutoReversal").ToString();
            _sf4Memory = new SF4Memory();
            _sf4Memory.InitializeMemory();
            PlayerNumber = PlayerNumber.Two;
            ReversalOnDamage = true;
            ReversalOnBlock = false;
            TimeLineViewModel = new TimeLineViewModel(windowManager, events)
            {
                Enabled = false
            };
        }
    }
}
