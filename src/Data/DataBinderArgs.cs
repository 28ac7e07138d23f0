namespace SYTAREX.Data
{
    /// <summary>
    /// Asks a bound control whether its value is valid for Field; Valid stays true until a check
    /// fails, and Message then says why.
    /// </summary>
    public class DataBinderIsValidArgs
    {
        public MetadataField Field;
        public bool Valid = true;
        public string Message = "";

        public DataBinderIsValidArgs(MetadataField Field)
        {
            this.Field = Field;
        }
    }

    /// <summary>
    /// A related-records control sets LazySelect to load itself later instead of when the binder
    /// selects its record.
    /// </summary>
    public class DataBinderLazySelectArgs
    {
        public bool LazySelect;
    }

    /// <summary>
    /// A related-records control sets Dirty when it holds unsaved changes.
    /// </summary>
    public class DataBinderIsDirtyArgs
    {
        public bool Dirty;
    }
}
