/// <summary>
/// Plain data holder for table name, column and row inDate behind pass-through properties, with
/// public Title and Content fields the constructor starts as empty strings, not null.
/// </summary>
public class PostItem
{
	private string tableName;
	private string column;
	private string rowInDate;
	public string TableName
	{
		get
		{
			return this.tableName;
		}
		set
		{
			this.tableName = value;
		}
	}
	public string Column
	{
		get
		{
			return this.column;
		}
		set
		{
			this.column = value;
		}
	}
	public string RowInDate
	{
		get
		{
			return this.rowInDate;
		}
		set
		{
			this.rowInDate = value;
		}
	}
	public string Title;
	public string Content;
	public PostItem()
	{
		this.Title = "";
		this.Content = string.Empty;
	}
}
