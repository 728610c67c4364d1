namespace MarkBase.Entity;

// A named SQL parameter; a name without @, : or $ gets @.
public class DataPara
{
	public DataPara(string name, object value)
	{
		Name = name.Length > 0 && "@:$".IndexOf(name[0]) >= 0 ? name : "@" + name;
		Value = value;
	}
	public string Name { get; }
	public object Value { get; }
}
