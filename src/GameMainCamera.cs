/*
 * After every Update, places this object eight units past the player on x, and gets or sets the
 * camera background color.
 */
using UnityEngine;

public class GameMainCamera : MonoBehaviour
{
	public Player player;
	public Camera myCamera;

	public GameMainCamera()
	{
	}

	public void setBackgroundColor(Color color)
	{
        myCamera.backgroundColor = color;
    }

	public Color getBackgroundColor()
	{
		return myCamera.backgroundColor;
	}

	private void LateUpdate()
	{
        Vector3 newpos = transform.localPosition;

		// Only x follows the player; y and z keep their current values.
		newpos.x = player.transform.localPosition.x + 8f;
        transform.localPosition = newpos;
	}
}
