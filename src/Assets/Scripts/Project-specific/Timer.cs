/*
 * Shows a four-character string, one character per TextMesh, and fades the digits between two
 * colours. The restart label is hidden by making it transparent.
 */
using UnityEngine;

public class Timer : MonoBehaviour {
	public TextMesh pos0;
	public TextMesh pos1;
	public TextMesh pos2;
	public TextMesh pos3;
	public TextMesh posMid;
	public TextMesh restart;
	private float slowColorValue = 0;
	public Color slowColor = Color.white;
	public Color normalColor = Color.red;

	// Use this for initialization
	void Start () {
		HideRestart();
	}

	public void ShowRestart(){
		restart.color = Color.white;
	}

	public void HideRestart(){
		restart.color = Color.clear;
	}
	public void SetSlow(float val){
		// Steps at most 5 per unscaled second toward val, so 0 to 1 takes 0.2 s. 0 gives slowColor
		// and 1 gives normalColor.
		slowColorValue = Mathf.MoveTowards(slowColorValue,val,Time.unscaledDeltaTime * 5);
		pos0.color = Color.Lerp(slowColor,normalColor,slowColorValue);
		pos1.color = Color.Lerp(slowColor,normalColor,slowColorValue);
		pos2.color = Color.Lerp(slowColor,normalColor,slowColorValue);
		pos3.color = Color.Lerp(slowColor,normalColor,slowColorValue);
		posMid.color = Color.Lerp(slowColor,normalColor,slowColorValue);
	}

	public void SetText(string txt){
		// txt needs at least four characters or Substring throws; extra characters are ignored.
		pos0.text = txt.Substring(0,1);
		pos1.text = txt.Substring(1,1);
		pos2.text = txt.Substring(2,1);
		pos3.text = txt.Substring(3,1);
	}
}
