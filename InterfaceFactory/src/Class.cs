namespace InterfaceFactory {
    public static class Class {
        private static IClassFactory _Factory;
         
        public static IClassFactory Factory {
            get {return _Factory;}
            set {_Factory = value;}
        }
 
        static Class() {
            // Set default factory
            _Factory = new ClassFactory();
            _Factory.Register<IClassFactory, ClassFactory>(); // Default
        }
 
        /// <summary>
        /// Call this when you want to replace the current factory with a child factory of it.
        /// Will save the previous IClassFactory.  You can restore it by calling RestoreSnapshot()
        /// </summary>
        /// <returns> The previous factory </returns>
        public static IClassFactory TakeSnapshot() {
            IClassFactory val = _Factory;
            // Callers keep the returned factory; nested snapshots must be restored in reverse
            // order, or an inner child factory stays global.
            _Factory = _Factory.CreateChildFactory();
            return val;
        }
 
        /// <summary>
        /// Use this to restore previous Factory after a call to TakeSnapshot()
        /// </summary>
        /// <param name="previousFactory">the factory to restore, returned by the TakeSnapshot() call.</param>
        public static void RestoreSnapshot(IClassFactory previousFactory) {
            // Any value is stored as given, with no check that it came from TakeSnapshot().
            _Factory=previousFactory;
        }
    }
}
