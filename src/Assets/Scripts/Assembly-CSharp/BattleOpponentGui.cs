/// <summary>
/// Shows the opponent's level, name and summed building shield and hull totals during a battle, and
/// sets BattleWon once both totals are used up. Setup records the starting totals as the gauges'
/// full-scale values, so it has to run before UpdateOpponent. Each later UpdateOpponent call
/// re-sums GameState.Opponent.Buildings, writes the text and gauge fractions, and fires hit
/// particles when a gauge drops. Show, StartBattle and DisplayLoot switch the loot box and timer on
/// or off around a battle.
/// </summary>
public class BattleOpponentGui : UnityEngine.MonoBehaviour
{
    public BattleTimer Timer;
    public LevelAndNameCombo LevelnameCombo;

    public tk2dUIProgressBar ShieldGauge;
    public tk2dUIProgressBar HpGauge;

    public tk2dTextMesh hpAmountText;
    public tk2dTextMesh shieldAmountText;

    public UnityEngine.GameObject BattleCardContainer;
    public LootBox LootBox;

    public UnityEngine.ParticleSystem HpHit;
    public UnityEngine.ParticleSystem ShieldHit;

    /// <summary>
    /// Totals captured in Setup; they are the denominators that make a full gauge equal 1.
    /// </summary>
    private int oppononentTotalShield;
    private int oppononentTotalHp;

    /// <summary>
    /// Scratch position reused for both emitters; only x is ever changed, so y and z stay zero.
    /// </summary>
    private UnityEngine.Vector3 HitPosition = UnityEngine.Vector3.zero;

    public void Show()
    {
        LootBox.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
    }

    public void Hide()
    {
        this.gameObject.SetActive(false);
    }

    public void DisplayLoot(LootDAO loot)
    {
        if (loot == null)
        {
            LootBox.gameObject.SetActive(false);
        }
        else
        {
            LootBox.gameObject.SetActive(true);
            LootBox.Setup(loot);
        }
    }

    void Awake()
    {
        // The panel stays hidden until Show is called.
        this.gameObject.SetActive(false);
        Timer.Hide();
    }

    public void StartBattle()
    {
        Timer.StartBattle();
        LootBox.gameObject.SetActive(false);
    }

    public void EndBattle()
    {
        Timer.Hide();
    }

    public void Setup(User opponent)
    {
        string name = opponent.DAO.name;
        if (name.IndexOf("[C") == 0)
        {
            name = name.Substring(8);
        }
        HitPosition = UnityEngine.Vector3.zero;
        LevelnameCombo.Setup(opponent.DAO.level, name);
        // Taken before UpdateOpponent so the first update shows full gauges whenever the totals
        // are above zero.
        oppononentTotalShield = getCurrentBuildingShieldTotal();
        oppononentTotalHp = getCurrentBuildingHpTotal();
        UpdateOpponent();
    }

    public bool BattleWon { get; private set; }

    public void UpdateOpponent()
    {
        int shieldTotal = getCurrentBuildingShieldTotal();
        int hpTotal = getCurrentBuildingHpTotal();
        hpAmountText.text = hpTotal.ToString();
        shieldAmountText.text = shieldTotal.ToString();
        float oldHp = HpGauge.Value;
        float oldShield = ShieldGauge.Value; ;
        // A zero starting shield gives an empty gauge instead of dividing by zero; 30 of 120 gives
        // 0.25.
        ShieldGauge.Value = oppononentTotalShield > 0 ? (float) shieldTotal / (float) oppononentTotalShield : 0f;
        HpGauge.Value = (float) hpTotal / (float) oppononentTotalHp;
        // True only when the combined total is zero or below.
        BattleWon = ((shieldTotal + hpTotal) < 1);
        // Compared with the value from before this update, so particles fire only on a drop; a
        // fraction of 0.25 puts the emitter at local x = 1.
        if (oldShield > ShieldGauge.Value)
        {
            HitPosition.x = ShieldGauge.Value * 4;
            ShieldHit.transform.localPosition = HitPosition;
            ShieldHit.Emit(UnityEngine.Random.Range(20, 40));
        }
        if (oldHp > HpGauge.Value)
        {
            HitPosition.x = HpGauge.Value * 4;
            HpHit.transform.localPosition = HitPosition;
            HpHit.Emit(UnityEngine.Random.Range(20, 40));
        }
    }

    private int getCurrentBuildingShieldTotal()
    {
        int sum = 0;
        foreach (Building building in GameState.Opponent.Buildings)
        {
            sum += building.BattleState.ShieldEnergy;
        }
        return sum;
    }

    private int getCurrentBuildingHpTotal()
    {
        int sum = 0;
        foreach (Building building in GameState.Opponent.Buildings)
        {
            sum += building.BattleState.HullStrength;
        }
        return sum;
    }

    void OnEnable()
    {
    }
}
