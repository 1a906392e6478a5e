/*
 * The screen edge where a banner ad is anchored: top or bottom.
 */
namespace GoogleMobileAds.Api {
  public enum AdPosition {
    Top,
    Bottom
  }
}
