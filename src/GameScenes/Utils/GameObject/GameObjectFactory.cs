/*
 * Turns a portal type name and its symbol into a PortalIn or PortalOut model, taking the pair
 * index from the second dash-separated part of the symbol.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameScenes.Data.GameObject;
using System.Linq;
using GameScenes.Data.GameObject.Portal;

namespace GameScenes.Utils.GameObject {
    public static class GameObjectFactory {

		public static string ErrorMessage { get; set; }
		public static GenericPortal CreatePortalObjectFromName(string typeName, string symbol)
		{
			switch (typeName.ToLowerInvariant())
			{
			case "portalin":
				List<string> funcInfoPortalIn = symbol.Split('-').ToList ();
				// For example, symbol "P-2" gives pair index 2; a symbol with no dash throws when
				// index 1 is read.
				int pairIndexOfPortalIn = Convert.ToInt32 (funcInfoPortalIn [1]);
				PortalIn modelPortalIn = new PortalIn (symbol, pairIndexOfPortalIn);
				return modelPortalIn;
			case "portalout":
				List<string> funcInfoPortalOut = symbol.Split('-').ToList ();
				int pairIndexOfPortalOut = Convert.ToInt32 (funcInfoPortalOut [1]);
				PortalOut modelPortalOut = new PortalOut (symbol, pairIndexOfPortalOut);
				return modelPortalOut;

			}
			// Any other type name, compared case-insensitively, yields null.
			return null;
		}
    }
}
