/*
 * Contract for an analytic event exposing an ID, a details map and comparison.
 */
using System.Collections.Generic;

namespace FenroLin
{
    public interface IAnalyticEvent
    {
        string GetID();
        Dictionary<string, object> GetDetails();

        bool Compare(IAnalyticEvent e);
    }
}
