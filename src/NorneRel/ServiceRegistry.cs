/*
 * Maps each type to a single service object. RegisterService refuses a second entry for the same
 * type unless overwriting is requested. GetService logs a warning and returns default(T), which is
 * null for reference types, when nothing is registered. Dispose clears and drops the map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace NorneRel {
    public class ServiceRegistry: IServiceRegistry {
        private IDictionary<System.Type, object> serviceRegistry = null;

        public ServiceRegistry() {
            this.serviceRegistry = new Dictionary<System.Type, object>();
        }

        public void Dispose() {
            if(serviceRegistry != null) {
                this.serviceRegistry.Clear();
            }

            serviceRegistry = null; 
        }

        public bool RegisterService(Type type, object service, bool overwriteExisting = false) {
            if(this.serviceRegistry.ContainsKey(type)) {
                if(overwriteExisting)
                {
                    // Removing the old entry first lets the Add below succeed, because
                    // Dictionary.Add throws on an existing key.
                    this.serviceRegistry.Remove(type);
                } 
                else 
                {
                    Debug.LogWarning("ServiceRegistry | Service of type '" + service.GetType() + "' already registered");
                    return false;
                }
            }

            this.serviceRegistry.Add(type, service);
            return true;
        }

		public T GetService<T>() {
			T service = default(T);

			try {
				service = (T)serviceRegistry[typeof(T)];
			} catch (KeyNotFoundException) { 
				Debug.LogWarning("ServiceRegistry | Service of type '" + typeof(T) + "' not registered");
				return service;
			}

			return service;
		}

        public void RemoveService<T>() {
            try {
                this.serviceRegistry.Remove(typeof(T));
            } catch (KeyNotFoundException) {
                Debug.LogWarning("ServiceRegistry | Service of type '" + typeof(T) + "' not registered");
            }
        }
    }
}
