using UnityEngine;

public class HomeBase : MonoBehaviour
{

    public HomeBaseType BaseType;
    public Transform BasePosition;

    private BaseLayout layout;

    public static HomeBase PlayerHomeBase { get; private set; }
    public static HomeBase ReplayHomeBase { get; private set; }

    public Planet HomePlanet { get; set; }
    public User User { get; private set; }
    public BaseIcon Icon { get; private set; }

    // Builds a fresh layout on this base that shows the buildings of the given user.
    public void ShowLayout(User user)
    {
        HideLayout();
        GameObject layoutObject = new GameObject("BaseLayout");
        layoutObject.transform.parent = transform;
        layoutObject.transform.localPosition = Vector3.zero;
        layoutObject.transform.localRotation = Quaternion.identity;
        layout = layoutObject.AddComponent<BaseLayout>();
        user.SetUpBase(layout);
    }//ShowLayout

    public void HideLayout()
    {
        if (layout == null)
        {
            return;
        }
        Destroy(layout.gameObject);
        layout = null;
    }//HideLayout

    void Awake()
    {
        if (BaseType == HomeBaseType.PlayerHome)
        {
            PlayerHomeBase = this;
            User = GameState.Player;
        }
        else
        {
            User = User.CreateEmptyUser();
        }
        if (BaseType == HomeBaseType.Replay)
        {
            ReplayHomeBase = this;
        }
    }//awake

    void Start()
    {
        Icon = (BaseIcon)Instantiate(PrefabLibrary.ActiveInstance.baseIcon);
        Icon.transform.parent = PrefabLibrary.ActiveInstance.ParentGuiWorld;
        Icon.GetComponent<Follow3dObject2>().target = BasePosition;
        Icon.SetZoomtarget(this);
        Icon.Initialize(GuiColors.ActiveInstance.GuiBaseColor, User);
        Icon.ShowIcon(false);
    }//start

}//class
