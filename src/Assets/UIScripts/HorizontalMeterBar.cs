using UnityEngine;

// GameUI class with horizontal gauge that goes from left to right
public class HorizontalMeterBar : MeterBar
{
    private float widthMax;

    public HorizontalMeterBar(Transform parent, Object prefab) : base(parent, prefab) 
    {
        widthMax = meterRect.width;
    }

    public override void UpdateInset()
    {
        base.UpdateInset();
        widthMax = meterRect.width;
    }

    public override void SetMeter(float ratio)
    {
        // Example: full width 200 and ratio 0.5 give 100. The ratio is not clamped.
        meterRect.width = ratio * widthMax;
        meterTexture.pixelInset = meterRect;
    }
}
