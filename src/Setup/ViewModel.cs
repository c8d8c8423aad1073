/*
 * View model over one job setting of type TSetting that reads and writes it through a saver and
 * resolves entities and jobs from its container. Setting loads lazily on first read, and Reload
 * creates and saves a default setting when the saver returns none. Save writes the setting and
 * then reloads it, so the cached value is the one read back from storage. SetupEntity chooses its
 * entity by SetupRecipeType, and CreatImage stamps new images with the file store directory.
 */
using System;
using Valritix.Auto;
using Valritix.Auto.Exceptions;
using Valritix.Auto.Setup;
using Valritix.File.Extension;
using Valritix.IOC;

namespace Valritix.Auto.Setup
{
    public class ViewModel<TSetting> : IViewModel<TSetting>, IObjWithIOContainer where TSetting : ISetting, new()
    {
        public IEntity Entity
        {
            get => Container.Resolve<IEntity>();
        }
        /// <summary>
        /// Job SetupEntity 
        /// 1 SetupRecipeType是Recipe的时候是<see cref="SetupEntityJob"/> 里面的Entity
        /// 2 SetupRecipeType是Setup的时候是Entity
        /// 3 SetupRecipeType是None的时候抛异常
        /// </summary>
        public IEntity SetupEntity
        {
            get
            {
                if (SetupRecipeType == SetupRecipeType.Recipe)
                {
                    // In Recipe mode the entity comes from the container of the job registered
                    // under the name Setup.
                    return Container.Resolve<Job>("Setup").Container.Resolve<IEntity>();
                }
                else if (SetupRecipeType == SetupRecipeType.Setup)
                {
                    return Entity;
                }
                else
                    throw new Exception("the viewmodel is neither recipe nor setup type");
            }
        }

        public IOContainer Container { get; internal set; }

        public TSetting Setting
        {
            get
            {
                // The first read triggers Reload, which may write a default file as a side effect.
                if (_Setting == null)
                    Reload();
                return _Setting;
            }
            protected set { _Setting = value; }
        }

        public T GetSetting<T>() where T : class, ISetting, new()
        {
            return JobHelper.GetSetting<T>(this, SetupRecipeType);
        }

        public string FileStoreDir { get; internal set; }

        /// <summary>
        /// Starts as None, for which SetupEntity throws; GetSetting also receives this value.
        /// </summary>
        public SetupRecipeType SetupRecipeType { get; internal set; } = SetupRecipeType.None;

        protected internal ISaver<ISetting> Saver;

        public void Clear()
        {
            // Remove is called with no id, and the cached setting is not cleared until the next
            // Reload.
            Saver.Remove();
        }//clear

        private TSetting _Setting;

        public virtual void Reload()
        {
            TSetting setting = Saver.Get<TSetting>();
            if (setting == null)
            {
                // A missing setting is replaced with a new TSetting that is saved at once, so
                // later loads find stored data.
                Saver.Save(setting = new TSetting());
            }
            Setting = setting;
        }
        public virtual void Save()
        {
            Saver.Save(Setting);
            // Reading back after the write replaces the cached instance with a freshly loaded one.
            Reload();   //reinit
        }


        public ImageProp CreatImage(System.Drawing.Image image)
        {
            var result = new ImageProp(image);
            // The image gets this view model's store directory as its root.
            result.RootDir = FileStoreDir;
            return result;
        }




    }
}
