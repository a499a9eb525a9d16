// Replacement of DeepEquals (deep object comparer): CompareObjects, handing the work to CompareNETObjects.
using KellermanSoftware.CompareNetObjects;

namespace DeepEquals
{
	public class CompareObjects
	{
		readonly CompareLogic logic = new CompareLogic();

		// True when the two objects are equal member by member, through lists and dictionaries.
		public bool Compare(object object1, object object2)
		{
			return logic.Compare(object1, object2).AreEqual;
		}
	}
}
