/*
 * Tints the renderer's material white on press and grey on release; the Render messages forward to
 * these two handlers.
 */
using UnityEngine;

public class DefaultButtonHighlight : MonoBehaviour {

	
void OnButtonPressed () {
	renderer.material.color = Color.white;
}

void OnButtonReleased()
{
	renderer.material.color = Color.grey;
}

void RenderButtonPressed()
{
	OnButtonPressed();
}

void RenderButtonReleased()
{
	OnButtonReleased();
}
}
