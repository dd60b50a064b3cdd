/*
 * Paging request whose defaults are the first page with ten rows.
 */
namespace SolleRa.Sugar;

public sealed class PagedQueryBase
{
    public int PageIndex { get; set; } = 1;

    public int PageSize { get; set; } = 10;
}
