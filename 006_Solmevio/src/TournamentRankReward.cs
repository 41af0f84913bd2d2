/*
 * Shows a rank label, a reward amount and a tiled line that fills the width left between them.
 */
using System;
using UnityEngine;
using Analytics = PlatoonFramework.Analytics;
using Object = System.Object;

public class TournamentRankReward : MonoBehaviour {
  // Inspector Variables
  [SerializeField] private SpriteText m_lblRank;
  [SerializeField] private UITiledSprite m_imgLine;
  [SerializeField] private SpriteText m_lblRewardAmount;

  // Internal variables
  protected int m_iRewardAmount;
  protected float m_fLineOriginalWidth;

  //methods
  private void Awake() {
    // The width is saved once here, so each reward change recomputes the line from it instead of
    // shrinking it again.
    m_fLineOriginalWidth = m_imgLine.width;
  }

  private void Start() {
    // Moves the line right past the rank text plus 2 units.
    m_imgLine.transform.position += new Vector3(m_lblRank.TotalWidth + 2, 0, 0);
  }

  // properties
  public int RewardAmount {
    get { return m_iRewardAmount; }
    set {
      m_iRewardAmount = value;
      m_lblRewardAmount.Text = UtilityScript.ThousandFormat(m_iRewardAmount, false);
      // Example: original width 100 with label widths 20 and 10 leaves 100 − 10 − 20 − 4 = 66.
      m_imgLine.width = m_fLineOriginalWidth - m_lblRewardAmount.TotalWidth - m_lblRank.TotalWidth - 4;
      m_imgLine.UpdateCamera();
    }
  }

}
