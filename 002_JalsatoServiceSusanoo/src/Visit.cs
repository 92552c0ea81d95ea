/*
 * Runs a visit to another player's field as a state machine advanced once per Update call. It
 * requests that player's field, temporarily swaps AnimalMain's user data for the visited player's
 * data, builds and updates a BuildingEngine and opens the AnotherField UI. On the back-home event
 * it waits, starts a transition and restores the original data in AfterTreatment, which finally
 * sets Done.
 */
namespace Jalsato.Service.Susanoo
{
    using Jalsato.Ville;
    using Jalsato.Service.Eden;
    using Jalsato.Service.Susanoo.ServerAPI;
    using Jalsato.Service.Susanoo.Ui;
    using Jalsato.Service.Susanoo.UserData;
    using System;

    public class Visit
    {
        private bool done = false;
        private BuildingEngine buildingEngine = null;
        private ulong userId = 0;
        /// <summary>
        /// The local player's data, saved before the swap so AfterTreatment can put it back.
        /// </summary>
        private Data originalUserData = null;
        private StateMachine mStateMachine = null;
        private bool selfIsLeader = false;
        private AnotherField anotherField = null;
        /// <summary>
        /// Number of further StateDone calls before the transition starts; set to 10 on the
        /// back-home event.
        /// </summary>
        private int waitUntilDone = 0;

        public Visit()
        {
            this.initState();
        }

        private void AfterTreatment()
        {
            Interaction.Instance.ClearCallbacks();
            if (this.buildingEngine != null)
            {
                this.buildingEngine.Destroy();
                this.buildingEngine = null;
            }
            if (this.originalUserData != null)
            {
                // Without this restore the visited player's data would stay in place after the
                // visit.
                AnimalMain.Instance.UserData = this.originalUserData;
            }
            this.done = true;
        }

        private void execState()
        {
            this.mStateMachine.Exec();
        }

        private void initState()
        {
            this.mStateMachine = new StateMachine("Visit");
            this.mStateMachine.Spawn(new System.Action(this.StateStart));
        }

        /// <summary>
        /// Must be called before Update reaches the loading step, which sends this id in the
        /// request.
        /// </summary>
        public void SetVisitPlayerId(ulong id)
        {
            this.userId = id;
        }

        private void StateDone()
        {
            // Counts down ten Update calls; after that each call starts the transition again until
            // IsNowLoading is true, and only then leaves the state machine.
            if (--this.waitUntilDone <= 0)
            {
                Transition.GetInstance().Start(new System.Action(this.AfterTreatment), false);
                if (Transition.GetInstance().IsNowLoading())
                {
                    this.mStateMachine.Exit();
                }
            }
        }

        private void StateStart()
        {
            this.mStateMachine.SwitchTo(new System.Action(this.StateStartLoadingMap));
        }

        private void StateStartLoadingMap()
        {
            PlayerFieldGet get = new PlayerFieldGet();
            get.request.player_id = this.userId;
            get.onReceive = delegate (string response) {
                // The order matters: the local data and leader role are read before the response
                // replaces the user data.
                this.originalUserData = AnimalMain.Instance.UserData;
                this.selfIsLeader = AnimalMain.Instance.UserData.GetPlayerUnionRole() == ServerAPI.Union.Member.Role.Leader;
                AnimalMain.Instance.UserData = Data.Load(response);
                // Assigning buildingEngine is what StateWaitLoadingMap polls for, so the UI only
                // starts after this callback has run.
                this.buildingEngine = new BuildingEngine(response, true);
                AnimalMain.Instance.UserData.SetBuildingEngine(this.buildingEngine);
                AnimalMain.Instance.UserData.DeployUnits();
                this.buildingEngine.Init();
            };
            SusanooCommunicationEngine.GetInstance().AddCommand(get);
            this.mStateMachine.SwitchTo(new System.Action(this.StateWaitLoadingMap));
        }

        private void StateStartVisit()
        {
            // Inside the callback, UserData is still the visited player's, so the header shows
            // their name and trophies alongside the local player's leader flag.
            ViewEngine.GetInstance().ChangeUI("AnotherField", delegate (object c) {
                this.anotherField = c as AnotherField;
                string name = AnimalMain.Instance.UserData.GetPlayerName();
                string leagueNameLwf = AnimalMain.Instance.UserData.GetPlayerPersonalLeagueNameLwf();
                string playerUnionName = AnimalMain.Instance.UserData.GetPlayerUnionName();
                string unionFlagNameLwf = AnimalMain.Instance.UserData.GetPlayerUnionFlagNameLwf();
                ushort playerTrophy = AnimalMain.Instance.UserData.GetPlayerTrophy();
                this.anotherField.init(name, leagueNameLwf, playerUnionName, unionFlagNameLwf, playerTrophy, this.selfIsLeader);
            }, (string) null, -1);
            Transition.GetInstance().End();
            this.mStateMachine.SwitchTo(new System.Action(this.StateWaitVisit));
        }

        private void StateWaitLoadingMap()
        {
            if (this.buildingEngine != null)
            {
                this.mStateMachine.SwitchTo(new System.Action(this.StateStartVisit));
            }
        }

        private void StateWaitVisit()
        {
            if (this.buildingEngine != null)
            {
                this.buildingEngine.Update();
            }
            EventInfo info = null;
            // Pops all pending AnotherField events this frame; other events are discarded, and the
            // first back-home event switches to StateDone.
            while (ViewEngine.GetInstance().TryPopEvent("AnotherField", out info))
            {
                if (info.Name == "BACK_HOME_AnotherFieldEvent")
                {
                    ErrorEngine.Log("<color=green>AnotherFieldEvent.BACK_HOME</color>", new object[0]);
                    this.waitUntilDone = 10;
                    this.mStateMachine.SwitchTo(new System.Action(this.StateDone));
                    return;
                }
            }
        }

        public void Update()
        {
            this.execState();
        }

        public bool Done
        {
            get
            {
                return this.done;
            }
        }
    }
}
