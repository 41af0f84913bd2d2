/// <summary>
/// A sprite text that may split its text into pages.
/// </summary>
public interface IPagedSpriteText
{
    bool IsPagedSprite();

    void SetPage( int iPage );

    int GetPage();

    int GetTotalPage();
}
