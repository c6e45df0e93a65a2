/// <summary>
/// Contract for list entries that can be cleared and refreshed.
/// </summary>
public interface IListItem {
	void Clear();
	void Refresh();
}
