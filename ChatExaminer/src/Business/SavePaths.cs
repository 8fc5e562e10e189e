/*
 * Collects paths in an array sized by count, which must be set before index 0 is added.
 */
namespace ChatExaminer.Business
{
	public class SavePaths
	{
		public int count;
		public string[] arrayPaths;

		public SavePaths()
		{
		}
		public void AddPath(string path, int index)
		{
			if (index==0)
			{
				this.arrayPaths=new string[this.count];
			}
			this.arrayPaths[index]=path;
		}
	}
}
