/// <summary>
/// Contract for a card menu owner: it exposes player data and sprites, and answers album, display,
/// drag and click queries.
/// </summary>
public interface ICardMenuManager
{
    PlayerDataManager playerData { get; }
    CardSprites cardSprites { get; }

    void BigDisplayCard(AlbumCard albumCard);
    bool DraggingLibraryCard(AlbumCard albumCard, UnityEngine.Vector3 touchPosition);
    bool IsInAlbum();
    bool ShowAllCards();
    bool isShowingMiniDescription();
    void ClickedListItem(UnityEngine.Vector3 touchPosition);


}
