/*
 * Service advanced through an IEnumerator-returning Update that takes a delta time, and
 * disposable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel.Utilities.Mono
{
    public interface IMonoUtilityService
    {
        IEnumerator Update(float deltaTime);

        void Dispose();
    }
}
