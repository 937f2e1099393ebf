/// <summary>
/// Chooses how a new road's first rows are linked to the old road's last rows after a turn. None
/// links nothing, OnlyFirst links all of them to the first new row, and N links each new row to the
/// old row beside it.
/// </summary>
public enum AssignSideRowsType
{
	None,
	OnlyFirst,
	N
}
