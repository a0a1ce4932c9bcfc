/// <summary>
/// Base for file jobs: Run executes the overridable ThreadedFunction and sets IsDone only if that
/// call returns without throwing.
/// </summary>
public class ThreadedFileOperation
{
    private bool isDone = false;

    public ThreadedFileOperation()
    {
    }

    protected virtual void ThreadedFunction(object objData)
    {
    }

    #region properties
    public bool IsDone { get { return isDone; } set { isDone = value; } }
    #endregion

    public void Run(object objData)
    {
        ThreadedFunction(objData);
        IsDone = true;
    }
}
