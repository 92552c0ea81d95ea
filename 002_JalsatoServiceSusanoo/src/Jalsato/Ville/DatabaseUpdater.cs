/*
 * Registers itself with the "Dictionary" database connector when constructed, and unregisters when
 * Detach is called or when finalised. Notify and Update do nothing here and are left for
 * subclasses to override.
 */
using UnityEngine;

namespace Jalsato.Ville
{
    public class DatabaseUpdater : IObserver
    {
        public DatabaseUpdater()
        {
            AnimalDatabaseConnector.GetInstance("Dictionary").AttachToDatabase(this);
        }
        ~DatabaseUpdater()
        {
            this.Detach();
        }
        public void Detach()
        {
            AnimalDatabaseConnector.GetInstance("Dictionary").DetachFromDatabase(this);
        }

        public virtual void Notify(object pObj) {}
        public virtual void Update(bool pIsNotify) {}
    }
}
