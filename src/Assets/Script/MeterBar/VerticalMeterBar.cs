/*
 * Scales a vertical meter's fill height by a ratio of the height it had at construction or at the
 * last inset update.
 */
using UnityEngine;

public class VerticalMeterBar : MeterBar	{
	
	private float heightMax;
	
	public VerticalMeterBar(Transform parent, Object prefab) : base(parent, prefab)	{
		heightMax = meterRect.height;
	}
	
	public override void UpdateInset ()	{
		base.UpdateInset ();
		
		heightMax = meterRect.height;
	}
	
	public override void SetMeter(float ratio)	{
		// For example, ratio 0.5 with a full height of 200 gives 100 pixels; the height is then
		// pushed to the texture inset.
		meterRect.height = ratio * heightMax;
		
		meterTexture.pixelInset = meterRect;
	}
}
