/*
 * Registry keyed by Type, where registration returns a bool and overwriteExisting defaults to
 * false.
 */
using System;

namespace NorneRel
{
    public interface IServiceRegistry
    {
        void Dispose();
        bool RegisterService(Type type, object service, bool overwriteExisting = false);
        T GetService<T>();
        void RemoveService<T>();
    }
}
