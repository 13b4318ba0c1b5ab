using UnityEngine;
using Holoville.HOTween;

/// <summary>
/// Attached to and coordinates all the visuals on the battle progress panel.
/// </summary>
public sealed class BattleProgress : MonoBehaviour
{
  #region Fields

  [SerializeField] private Vector3 tweenOrigin = new Vector3(0f, 0.15f, 0f);

  #endregion

  #region Methods

  public void Show()
  {
    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }
  
  private void Awake()
  {
  }
  
  private void OnEnable()
  {
    HOTween.From(gameObject.transform,
                 0.5f,
                 new TweenParms().Prop("localPosition", tweenOrigin, false).Ease(EaseType.EaseInOutExpo));
  }
  #endregion
}
