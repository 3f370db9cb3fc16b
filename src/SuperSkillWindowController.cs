/*
 * Fills the super skill explanation on enable with the all-time best, today's best and the part
 * from earlier days, and closes on Space, Return or Escape before resuming the game at once.
 */
using UnityEngine;

public class SuperSkillWindowController : WindowController {
	
	public tk2dTextMesh explainText;
	// Use this for initialization

	void OnEnable () {

		explainText.text = "Train to max up your Super Skill! It helps \nyou throw faster. ";
		explainText.text += "Alltime best result and \nbest of last 7 days increase the skill.\n\n";
		GameManager gm = GameManager.Instance;
		bool somePrinted = false;
		float todaysPart = 0;
		if(gm.AlltimeBestResult > 0) {
			explainText.text += "Alltime best +" + Mathf.RoundToInt(gm.AlltimeBestResult) + ".";
			somePrinted = true;
		}
		// Today's best only counts when the stored day string matches today's date in
		// GameManager's format, so a value from a previous day is ignored.
		if(gm.todaysBestResult > 0 && gm.todayString == gm.FormatAsDate(System.DateTime.Now)) {
			if(somePrinted)
				explainText.text += " ";
			explainText.text += "Today +" + Mathf.RoundToInt(gm.todaysBestResult) + ".";
			somePrinted = true;
			todaysPart = gm.todaysBestResult;
		}
		
		// What the skill holds beyond the all-time best and today's best comes from earlier days.
		if(gm.player.superSkill > todaysPart + gm.AlltimeBestResult) {
			if(somePrinted)
				explainText.text += " ";
			// With skill 150, all-time best 80 and today 30, this prints Earlier +40.
			explainText.text += "Earlier +" + Mathf.RoundToInt(gm.player.superSkill - todaysPart - gm.AlltimeBestResult) + ".";
			somePrinted = true;
		}

	}

	// Update is called once per frame
	void Update () {
		if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.Escape)) {
			this.Continue();
		}
	}
	
	public void Continue() {
		DeactivateWindow();
		GameManager gm = GameManager.Instance;
		gm.ContinueAfterMenu();
	}
}
