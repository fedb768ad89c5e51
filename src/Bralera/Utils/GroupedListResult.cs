namespace Bralera.Utils
{
    /// <summary>A grouped list answer: the status asked, the number of rows, the groups.</summary>
    public class GroupedListResult<TStatus, TTotal, TRows>
    {
        public GroupedListResult(TStatus status, TTotal total, TRows rows)
        {
            this.status = status;
            this.total = total;
            this.rows = rows;
        }

        public TStatus status { get; }
        public TTotal total { get; }
        public TRows rows { get; }
    }
}
