/*
 * Writes "v" plus the app version into the optional UI Text at start, and sets the TextMesh's text
 * on request.
 */
using UnityEngine;

public class TextMeshUpdater : MonoBehaviour {
	public TextMesh TextMesh;
	public UnityEngine.UI.Text Text;

	void Start () {
		if(Text != null)
			Text.text = "v"+Application.version.ToString();
	}

	public void UpdateText (string text)
	{
		TextMesh.text = text;
	}
}
