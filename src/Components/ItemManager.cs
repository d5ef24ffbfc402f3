using System;
using System.Collections.Generic;
using DotNetNuke.Data;
using DotNetNuke.Entities.Users;
using DotNetNuke.Framework;
using telnevo.Modules.oauthclientsso.Models;

namespace telnevo.Modules.oauthclientsso.Components
{
	/// <summary>
	/// Implementation class for the information service
	/// </summary>
	internal class ItemManager : ServiceLocator<IItemManager, ItemManager>, IItemManager
	{
		#region IItemManager Members

		/// <summary>
		/// Create a new information object
		/// </summary>
		/// <param name="t">The new information object</param>
		public void CreateItem(Item t)
		{
			// Each call opens its own data context and disposes it at the end of the using block,
			// so no repository outlives the method.
			using (IDataContext ctx = DataContext.Instance())
			{
				var rep = ctx.GetRepository<Item>();
				rep.Insert(t);
			}
		}

		/// <summary>
		/// Delete an information object
		/// </summary>
		/// <param name="itemId">Information object ID</param>
		/// <param name="moduleId">Module ID</param>
		public void DeleteItem(int itemId, int moduleId)
		{
			// The lookup is scoped by moduleId, so an itemId that belongs to another module is not
			// found here.
			Item t = GetItem(itemId, moduleId);
			DeleteItem(t);
		}

		/// <summary>
		/// Deletes an information object
		/// </summary>
		/// <param name="t">Information object</param>
		public void DeleteItem(Item t)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				var rep = ctx.GetRepository<Item>();
				rep.Delete(t);
			}
		}

	
		/// <summary>
		/// Retrieve a list of information objects
		/// </summary>
		/// <param name="moduleId">Module ID</param>
		/// <returns>An enumerable list of information objects</returns>
		public IEnumerable<Item> GetItems(int moduleId)
		{
			IEnumerable<Item> t;
			using (IDataContext ctx = DataContext.Instance())
			{
				var rep = ctx.GetRepository<Item>();
				// The module id is passed as the repository scope value, so only items of that
				// module come back.
				t = rep.Get(moduleId);
			}
			return t;
		}

		/// <summary>
		/// Returns an information object
		/// </summary>
		/// <param name="itemId">Information object ID</param>
		/// <param name="moduleId">Module ID</param>
		/// <returns>Returns the information object</returns>
		public Item GetItem(int itemId, int moduleId)
		{
			Item t;
			using (IDataContext ctx = DataContext.Instance())
			{
				var rep = ctx.GetRepository<Item>();
				// Matches on both the item id and the module scope value.
				t = rep.GetById(itemId, moduleId);
			}
			return t;

		}

		/// <summary>
		/// Update an information object
		/// </summary>
		/// <param name="t">The information object to update</param>
		public void UpdateItem(Item t)
		{
			using (IDataContext ctx = DataContext.Instance())
			{
				var rep = ctx.GetRepository<Item>();
				rep.Update(t);
			}
		}

		#endregion

		/// <summary>
		/// Override the GetFactory method to return a new instance of the class.
		/// </summary>
		/// <returns>An new instance of the ItemManager class</returns>
		protected override Func<IItemManager> GetFactory()
		{
			// ServiceLocator calls this factory to build the shared Instance that the controllers
			// use.
			return () => new ItemManager();
		}
	}
}
