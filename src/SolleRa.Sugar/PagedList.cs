/*
 * Immutable page of results holding the items, the total row count and the page position.
 */
namespace SolleRa.Sugar;

public class PagedList<T>(List<T> data, int total, int currentPage, int size)
{
    public List<T> Data { get; } = data;
    public int TotalCount { get; } = total;
    public int CurrentPage { get; } = currentPage;
    public int PageSize { get; } = size;
}
