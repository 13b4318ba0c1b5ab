/*
 * Counts down the battle clock, shown as clock time plus hundredths. StartCounter resets the
 * remaining time, text size, position, colour and pulsing. Each Update then subtracts the frame
 * time, redraws, and stops at zero; once ten seconds or less remain, it enlarges the text and
 * turns on its SpritePulser. StopCounter shows zero, TerminateCounter freezes the current value,
 * and both set RemainingSeconds to -1.
 */
using UnityEngine;

public sealed class BattleTimer : MonoBehaviour
{
  [SerializeField]
  private tk2dTextMesh timerText;
  private Color timerBaseColor;
  private SpritePulser pulser;

  public float RemainingSeconds { get; private set; }

  public void Show()
  {
    gameObject.SetActive(true);
  }

  public void Hide()
  {
    gameObject.SetActive(false);
  }

  public void StartBattle()
  {
    Show();
    StartCounter(GameConfiguration.BattleDuration);
  }

  public void StartCounter(float totalSeconds)
  {
    this.RemainingSeconds = totalSeconds;
    this.timerText.transform.localScale = Vector3.one;
    this.timerText.transform.localPosition = Vector3.zero;
    this.pulser.enabled = false;
    this.timerText.color = this.timerBaseColor;
    this.DisplayCounter(totalSeconds);
  }

  public void StopCounter()
  {
    this.DisplayCounter(0.0f);
    this.RemainingSeconds = -1f;
  }

  public void TerminateCounter()
  {
    this.DisplayCounter(this.RemainingSeconds);
    this.RemainingSeconds = -1f;
  }

  private void DisplayCounter(float totalSeconds)
  {
    if (this.timerText == null)
      return;
    // Example: 65.437 gives CeilToInt(6543.7) = 6544, so whole seconds are 65 and hundredths 44,
    // shown as the clock form of 65 followed by ":44". Negative input clamps the whole seconds to
    // zero.
    int wholeSeconds = Mathf.Max(0, Mathf.CeilToInt(totalSeconds * 100f) / 100);
    string clockText = TimeStrings.AsClockTime(wholeSeconds);
    int hundredths = Mathf.CeilToInt(totalSeconds * 100f);
    string hundredthsText = (hundredths % 100 * 1).ToString("D2");
    this.timerText.text = clockText + ":" + hundredthsText;
  }

  private void Awake()
  {
    this.timerBaseColor = this.timerText.color;
    this.pulser = this.GetComponent<SpritePulser>();
  }

  private void WarnCounter()
  {
    // Returns early once pulsing, so the larger scale and offset are applied only when the warning
    // starts.
    if (this.pulser.enabled)
      return;
    this.pulser.enabled = true;
    this.timerText.transform.localScale = new Vector3(2f, 2f, 1f);
    this.timerText.transform.localPosition = new Vector3(-4.15f, -0.42f, 0.0f);
  }

  private void Update()
  {
    this.RemainingSeconds -= Time.deltaTime;
    this.DisplayCounter(this.RemainingSeconds);
    // If Update keeps running after a stop, each frame stops again, showing zero and keeping the
    // warning state.
    if (this.RemainingSeconds <= 0f)
      this.StopCounter();
    if (this.RemainingSeconds > 10f)
      return;
    this.WarnCounter();
  }
}
