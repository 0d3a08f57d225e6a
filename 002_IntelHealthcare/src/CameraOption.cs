using System;
namespace Intel.Healthcare
{

/// <summary>
/// Read-only range and default for one camera setting, filled from native option data.
/// </summary>
public class CameraOption
    {
        internal int mMinValue;
        internal int mMaxValue;
        internal int mDefaultValue;
        internal int mStepSize;
        internal CameraOptionEnum mDescription;

        #region public properties

        /// <summary>
        /// Gets a string that represents the description of this CameraOption.
        /// </summary>
        public String Description
        {
            get
            {
                return mDescription.ToString();
            }
        }

        /// <summary>
        /// Gets a int value which is the minimum value for this CameraOption.
        /// </summary>
        public int MinValue
        {
            get
            {
                return mMinValue;
            }
        }

        /// <summary>
        /// Gets a int value which is the maximum value for this CameraOption.
        /// </summary>
        public int MaxValue
        {
            get
            {
                return mMaxValue;
            }
        }

        /// <summary>
        /// Gets a int value which is the default value for this CameraOption.
        /// </summary>
        public int DefaultValue
        {
            get
            {
                return mDefaultValue;
            }
        }

        /// <summary>
        /// Gets a int value which is the step size for this CameraOption.
        /// </summary>
        public int StepSize
        {
            get
            {
                return mStepSize;
            }
        }

        #endregion

        /// <summary>
        /// Declared with new rather than override, so object.ToString calls still use the default
        /// text.
        /// </summary>
        public string ToString()
        {
            return this.mDescription.ToString();
        }

        /// <summary>
        /// Two options are equal when their description and default value match; min, max and step
        /// size are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || (this.GetType() != obj.GetType()))
            {
                return false;
            }
            CameraOption option = (CameraOption)obj;
            return ((this.mDefaultValue.Equals(option.mDefaultValue)) &&
                (this.mDescription == option.mDescription));
        }

        public override int GetHashCode()
        {
            // Uses the same fields as Equals, so options equal by Equals hash alike.
            return this.mDefaultValue.GetHashCode() ^ this.mDescription.GetHashCode();
        }

        /// <summary>
        /// Underlying structure for the Options to Provide support for the "GetOption" API.
        /// </summary>
        internal struct CameraOptionRange
        {
            internal int minValue;		/// <summary>  minimum value  </summary>
            internal int maxValue;		/// <summary>  maximum value  </summary>
            internal int defaultValue;	/// <summary>  default value  </summary>
            internal int stepSize;		/// <summary>  stepSize value  </summary>

            /// <summary>
            /// Minimum value for this CameraOption.
            /// </summary>
            public int MinValue
            {
                get { return minValue; }
                set { minValue = value; }
            }
            /// <summary>
            /// Maximum Value for this CameraOption.
            /// </summary>
            public int MaxValue
            {
                get { return maxValue; }
                set { maxValue = value; }
            }
            /// <summary>
            /// Default Value for this CameraOption.
            /// </summary>
            public int DefaultValue
            {
                get { return defaultValue; }
                set { defaultValue = value; }
            }
            /// <summary>
            /// step size for this CameraOption.
            /// </summary>
            public int StepSize
            {
                get { return stepSize; }
                set { stepSize = value; }
            }
        } // struct CameraOptionRange

    }// class CameraOption
} // namespace Intel.Healthcare
