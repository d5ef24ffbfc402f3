using System.Collections.Generic;
using telnevo.Modules.oauthclientsso.Models;

namespace telnevo.Modules.oauthclientsso.Components
{
	/// <summary>
	/// IItemManager interface
	/// </summary>
	internal interface IItemManager
	{
		/// <summary>
		/// Create a new information object
		/// </summary>
		/// <param name="t">The information object to be created</param>
		void CreateItem(Item t);

		/// <summary>
		/// Delete an information object
		/// </summary>
		/// <param name="itemId">Information object ID</param>
		/// <param name="moduleId">Module ID</param>
		void DeleteItem(int itemId, int moduleId);

		/// <summary>
		/// Deletes an information object
		/// </summary>
		/// <param name="t">Information object</param>
		void DeleteItem(Item t);

		/// <summary>
		/// Retrieve a list of information objects
		/// </summary>
		/// <param name="moduleId">Module ID</param>
		/// <returns>An enumerable list of information objects</returns>
		IEnumerable<Item> GetItems(int moduleId);

		/// <summary>
		/// Returns an information object
		/// </summary>
		/// <param name="itemId">Information object ID</param>
		/// <param name="moduleId">Module ID</param>
		/// <returns>Returns the information object</returns>
		Item GetItem(int itemId, int moduleId);

		/// <summary>
		/// Update an information object
		/// </summary>
		/// <param name="t">The information object to update</param>
		void UpdateItem(Item t);
	}
}
