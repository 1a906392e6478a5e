/*
 * Wraps one instantiated meter-bar prefab as a GUI element. The constructor clones the prefab
 * under a parent and finds its Item and Meter child GUITextures. Subclasses implement SetMeter to
 * show a fill ratio, and they can use meterRect, a cached copy of the meter's pixel inset that
 * UpdateInset refreshes.
 */
using System;
using UnityEngine;

public abstract class MeterBar : MovableGUI
{
	private GameObject barObject;
	private Transform barTransform;
	private GUITexture barTexture;

	private GameObject itemObject;
	private GUITexture itemTexture;

	protected GUITexture meterTexture;
	protected Rect meterRect;

	private Vector3 screenPosition;

	public abstract void SetMeter(float ratio);

	/// <summary>
	/// The prefab must have children named Item and Meter, each carrying a GUITexture. If one is
	/// missing, Find returns null and the chained call throws.
	/// </summary>
	public MeterBar(Transform parent, UnityEngine.Object prefab)
	{
		barObject = (GameObject)UnityEngine.Object.Instantiate(prefab);
		barTransform = barObject.transform;
		barTransform.parent = parent;
		barTexture = barObject.GetComponent<GUITexture>();

		itemObject = barTransform.Find("Item").gameObject;
		itemTexture = itemObject.GetComponent<GUITexture>();
		
		meterTexture = barTransform.Find("Meter").GetComponent<GUITexture>();
		meterRect = meterTexture.pixelInset;
	}

	public Rect GetBarInset()
	{
		return barTexture.pixelInset;
	}

	public Rect GetMeterInset()
	{
		return meterTexture.pixelInset;
	}
	
	public Rect GetItemInset()
	{
		return itemTexture.pixelInset;
	}

	public void SetGUIPosition(Vector3 pos)
	{
		barTransform.position = pos;
	}

	public Vector3 GetGUIPosition()
	{
		return barTransform.position;
	}

	/// <summary>
	/// Re-reads the meter's current pixel inset into meterRect, which otherwise holds the value
	/// captured in the constructor.
	/// </summary>
	public virtual void UpdateInset()
	{
		meterRect = meterTexture.pixelInset;
	}

	public void SetEnabled(bool enabled)
	{
		barObject.SetActive(enabled);
	}

	public void SetItemTexture(Texture tex)
	{
		itemTexture.texture = tex;
	}
}
