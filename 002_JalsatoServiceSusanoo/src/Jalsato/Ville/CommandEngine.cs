/*
 * Lazily created singleton that dispatches named commands. A name registered in mCommandMap runs
 * that command and returns its result. Any other name is passed to the base engine and then
 * forwarded to the SoundEngine as an event, and the caller gets null.
 */
using System.Collections.Generic;
namespace Jalsato.Ville {

    public class CommandEngine : CommandEngineBase {

        private static CommandEngine mInstance;

        protected Dictionary<string, CommandBase> mCommandMap;

        /// <summary>
        /// The constructor is protected, so callers go through GetInstance and share one engine.
        /// </summary>
        protected CommandEngine() {
            this.mCommandMap = new Dictionary<string, CommandBase>();
        }

        public static CommandEngine GetInstance() {
            if (CommandEngine.mInstance == null) {
                CommandEngine.mInstance = new CommandEngine ();
            }
            return mInstance;
        }

        /// <summary>
        /// After this call, the next GetInstance builds a fresh engine with an empty command map.
        /// </summary>
        public static void DestroyInstance() {
            if (CommandEngine.mInstance != null) {
                CommandEngine.mInstance = null;
            }
        }

        public override object Execute(string pCommandName, object pData) {
            if (this.mCommandMap.ContainsKey(pCommandName) == true) {
                return this.mCommandMap[pCommandName].Run(pData);
            }
            // The base Execute result is discarded, so unregistered names always return null to
            // the caller.
            base.Execute(pCommandName, pData);
            SoundEngine.GetInstance().Event(pCommandName);
            return null;
        }

        public void Initialize() {
            return;
        }

    }
}
