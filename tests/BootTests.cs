// Jobs 1, 13, 14, 17, 36 from the running game: the start boots to the main menu, then the project's own services act.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Progress;
using StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Tests
{
    public class BootTests : GameTest
    {
        // Job 1: Preloader -> loading -> shader prewarm -> loading -> Main_Menu with the main menu open, without errors.
        [Fact]
        public void Boot_GoesThroughTheStatesToTheMainMenu()
        {
            var states = new List<string>();
            Engine.OnUpdate += () =>
            {
                string state = Start.Commands.CurrentState();
                if (state.Length > 0 && (states.Count == 0 || states[states.Count - 1] != state))
                    states.Add(state);
            };

            DiContainer container = BootToMainMenu();

            Assert.Equal(new[] { "LoadingState", "ShadersPrewarmState", "LoadingState", "MainMenuState" }, states);
            Assert.Equal("Main_Menu", SceneManager.GetActiveScene().name);
            Assert.Contains("PPRHD_MainMenu", Start.Commands.OpenWindows());
            Assert.IsType<StateMachine.States.MainMenuState>(container.Resolve<IGameStateMachine>().CurrentState.Value);
            Assert.DoesNotContain(Logged, l => l.StartsWith("Error") || l.StartsWith("Exception"));
        }
    }
}
