namespace OptionManager
{
    /// <summary>

    /// Feature data.

    /// </summary>

    public sealed class FeatureData

    {

        private string _id;

        private string _key;



        /// <summary>

        /// features <data/> ID.

        /// </summary>

        public string Id

        {

            get { return this._id; }

            // Only this assembly fills in Id and Key, from a data element's id and key attributes;
            // callers see them read-only.
            internal set { this._id = value; }

        }



        /// <summary>

        /// features <data/> value.

        /// </summary>

        public string Key

        {

            get { return this._key; }

            internal set { this._key = value; }

        }



        /// <summary>
        /// Fields stay null until the parser assigns them.
        /// </summary>
        public FeatureData()

        {

        }



    }



}
