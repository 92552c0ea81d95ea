/*
 * Names the events Battle dispatches; the values match Battle's literal strings.
 */
namespace Jalsato.Service.Susanoo.Ui {
	
	
	public class BattleEvent {
		
		public const string BACK_HOME = "BACK_HOME_BATTLE";
		
		public const string NEXT_SEARCH = "NEXT_SEARCH_BATTLE";
	}
}
