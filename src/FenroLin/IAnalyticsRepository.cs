/*
 * Contract for an analytic event store that adds, removes, loads by type, caches and trims events,
 * and builds payloads.
 */
namespace FenroLin
{
	public interface IAnalyticsRepository
	{
		void AddNewEvent(AnalyticEvent e);

	    void RemoveEvent(string eventID);

	    string GeneratePayload();

	    void Load<T>() where T : AnalyticEvent;

	    void Cache(bool force = false);

	    void ClearLastBatch();

	    bool Trim();

	    bool HasPendingEvents();
	}
}
