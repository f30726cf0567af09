using System;
using System.Collections.Generic;
using System.Linq;

using torneTec.Common.Foundation.BasicDataStructureInterfaces;
using TorneTec.Hbc.Data;

namespace torneTec.EIF.Tools.Base
{
    using torneTec.EIF.Container;
    /// <summary>
    /// DataModel Tool
    /// </summary>
    public class Tool
    {
        /// <summary>
        /// Tool constructor
        /// </summary>
        /// <param name="Handle">Handle to current Data Model</param>
        /// <param name="Flags">Flags to taggle tool behavoiur (e.g. DebugMode)</param>
        public Tool(Container Handle, Container Flags)
        {
            // The handle and flags are cloned, so later changes to the caller's containers are not
            // seen by this tool.
            this.Handle = Handle.Clone();
            this.Flags = Flags.Clone();

            Access = Handle.Get<Access>();
            // Falls back to the "DataKernel" entry when no "BaseAccess" entry exists; BaseAccess
            // stays null if neither is present.
            BaseAccess = Handle.Get<Access>("BaseAccess")??Handle.Get<Access>("DataKernel");

            // All attribute accessors are resolved once here, and every comparer below reads
            // through them, so they must exist before the comparers are built.
            iDatName          = Access.DataAspect.GetDataAccessor<String>("Name");
            iDatVersion       = Access.DataAspect.GetDataAccessor<String>("Version");
            iDatFlags         = Access.DataAspect.GetDataAccessor<UInt32>("Flags");
            iDatAddress       = Access.DataAspect.GetDataAccessor<UInt64>("Address");
            iDatAddressEnd    = Access.DataAspect.GetDataAccessor<UInt64>("AddressEnd");
            iDatLength        = Access.DataAspect.GetDataAccessor<UInt64>("Length");
            iDatAction        = Access.DataAspect.GetDataAccessor<String>("Action");
            iDatType          = Access.DataAspect.GetDataAccessor<String>("Type");
            iDatIsDeleted     = Access.DataAspect.GetDataAccessor<bool>("IsDeleted");

            // Each comparer keeps a reference to this tool and reads the accessors at call time,
            // not at construction time.
            iEqualityComparerAddressable = new EqualityComparerAddressable(this);
            iEqualityComparerSegmentable = new EqualityComparerSegmentable(this);
            iEqualityComparerSegmentableTouching = new EqualityComparerSegmentableTouching(this);
            iEqualityComparerSegmentableOverlaying = new EqualityComparerSegmentableOverlaying(this); 

            iComparerAddressable = new ComparerAddressable(this);
            iComparerSegmentableTouching = new ComparerSegmentableTouching(this);
            iComparerSegmentableOverlaying = new ComparerSegmentableOverlaying(this);
        }

        /// <summary>
        /// Object is not touching exception class
        /// </summary>
        public class NotTouchingException : Exception
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public NotTouchingException() : base("Segmentable objects are not touching each other")
            {
            }
        }

        /// <summary>
        /// Object is not overlaping exception class
        /// </summary>
        public class NotOverlapingException : Exception
        {
            /// <summary>
            /// Constructor
            /// </summary>
            public NotOverlapingException() : base("Segmentable objects are not overlaping each other")
            {
            }
        }

        /// <summary>
        /// Handle of data model
        /// </summary>
        public readonly Container      Handle;
        /// <summary>
        /// Handle of configuration flags
        /// </summary>
        public readonly Container      Flags;

        /// <summary>
        /// Data model access handle
        /// </summary>
        public readonly Access         Access;
        /// <summary>
        /// Data kernel access handle
        /// </summary>
        public readonly Access         BaseAccess;

        /// <summary>
        /// Name of an object
        /// </summary>
        public readonly IDataAccessor<string>  iDatName;
        /// <summary>
        /// Version of an object
        /// </summary>
        public readonly IDataAccessor<string>  iDatVersion;
        /// <summary>
        /// Object flags
        /// </summary>
        public readonly IDataAccessor<UInt32>  iDatFlags;
        /// <summary>
        /// Address of an object
        /// </summary>
        public readonly IDataAccessor<UInt64>  iDatAddress;
        /// <summary>
        /// End address of an object
        /// </summary>
        public readonly IDataAccessor<UInt64>  iDatAddressEnd;
        /// <summary>
        /// Length of an object
        /// </summary>
        public readonly IDataAccessor<UInt64>  iDatLength;
        /// <summary>
        /// Action of an object
        /// </summary>
        public readonly IDataAccessor<string>  iDatAction;
        /// <summary>
        /// Type of an object
        /// </summary>
        public readonly IDataAccessor<string>  iDatType;
        /// <summary>
        /// Deleted flag of an object
        /// </summary>
        public readonly IDataAccessor<bool>    iDatIsDeleted;

        /// <summary>
        /// EqualityComparer interface for Addressable IObjectBase interface
        /// </summary>
        public readonly IEqualityComparer<IObjectBase> iEqualityComparerAddressable;

        /// <summary>
        /// EqualityComparer interface for Segmentable IObjectBase interface
        /// </summary>
        public readonly IEqualityComparer<IObjectBase> iEqualityComparerSegmentable;

        /// <summary>
        /// EqualityComparer interface for Segmentable IObjectBase interface
        /// </summary>
        public readonly IEqualityComparer<IObjectBase> iEqualityComparerSegmentableTouching;

        /// <summary>
        /// EqualityComparer interface for Segmentable IObjectBase interface
        /// </summary>
        public readonly IEqualityComparer<IObjectBase> iEqualityComparerSegmentableOverlaying;

        /// <summary>
        /// Comparer interface for Addressable IObjectBase interface
        /// </summary>
        public readonly IComparer<IObjectBase> iComparerAddressable;

        /// <summary>
        /// Comparer interface for Segmentable IObjectBase interface
        /// </summary>
        public readonly IComparer<IObjectBase> iComparerSegmentableTouching;

        /// <summary>
        /// Comparer interface for Segmentable IObjectBase interface
        /// </summary>
        public readonly IComparer<IObjectBase> iComparerSegmentableOverlaying;

        /// <summary>
        /// Set deleted flag of one object
        /// </summary>
        /// <param name="iObject">IObjectBase interface</param>
        public void Delete(IObjectBase iObject)
        {
            // Only the flag is set; the object stays in the model and its children are not
            // touched.
            iDatIsDeleted.SetValue(iObject, true);
        }

        /// <summary>
        /// Set deleted flag of a list of objects
        /// </summary>
        /// <param name="iObjectList">IObjectBase interface</param>
        public void Delete(IEnumerable<IObjectBase> iObjectList)
        {
            // The input is copied first, so a lazy sequence is walked once and setting the flag
            // cannot change what is being iterated.
            List<IObjectBase> lToDelete = iObjectList.ToList();
            for (int i = 0; i < lToDelete.Count(); i++)
            {
                iDatIsDeleted.SetValue(lToDelete[i], true);
            }
        }

        /// <summary>
        /// Delete function for tree structure
        /// </summary>
        /// <param name="iObjectList">IObjectBase interface</param>
        /// <param name="iRelRecursion">Realation for recurive search</param>
        public void Delete(IEnumerable<IObjectBase> iObjectList, IRelationAccessor iRelRecursion)
        {
            // Copied into a list so that the sequence is enumerated once, even while children are
            // being marked.
            List<IObjectBase> lToDelete = iObjectList.ToList();
            for (int i = 0; i < lToDelete.Count(); i++)
            {
                // Children are marked before their parent, depth first. Recursion has no cycle
                // guard, so a relation that leads back to an ancestor never ends and overflows the
                // stack.
                Delete(iRelRecursion.Children(lToDelete[i]), iRelRecursion);
                iDatIsDeleted.SetValue(lToDelete[i], true);
            }
        }

        /// <summary>
        /// EqualityComparer interface for Addressable IObjectBase interface
        /// </summary>
        private class EqualityComparerAddressable : EqualityComparer<IObjectBase>
        {
            private Tool    Tool;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Tool">Tool interface</param>
            public EqualityComparerAddressable(Tool Tool)
            {
                this.Tool = Tool;
            }
            /// <summary>
            /// Is for every object an equal function
            /// </summary>
            /// <param name="x">Object x</param>
            /// <param name="y">Object y</param>
            /// <returns>True if both objects are equal</returns>
            public override bool Equals(IObjectBase x, IObjectBase y)
            {
                // Objects are equal when their start addresses match, whatever their length.
                return Tool.iDatAddress.GetValue(x) == Tool.iDatAddress.GetValue(y);
            }
            /// <summary>
            /// Hash code function
            /// </summary>
            /// <param name="obj">Inputobject</param>
            /// <returns>Hash code</returns>
            public override int GetHashCode(IObjectBase obj)
            {
                // The hash is built from the address, so objects with the same address share it.
                return Tool.iDatAddress.GetValue(obj).GetHashCode();
            }      
        }

        /// <summary>
        /// EqualityComparer interface for segmentable IObjectBase interface
        /// </summary>
        private class EqualityComparerSegmentable : EqualityComparer<IObjectBase>
        {
            protected Tool    Tool;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Tool">Tool interface</param>
            public EqualityComparerSegmentable(Tool Tool)
            {
                this.Tool = Tool;
            }

            /// <summary>
            /// Is for every object an equal function
            /// </summary>
            /// <param name="x">Object x</param>
            /// <param name="y">Object y</param>
            /// <returns>True if both objects are equal</returns>
            public override bool Equals(IObjectBase x, IObjectBase y)
            {
                // Equal only when start address and length both match, so 0x100 with length 0x10
                // equals another 0x100 with length 0x10 but not 0x100 with length 0x20.
                return Tool.iDatAddress.GetValue(x) == Tool.iDatAddress.GetValue(y) &&
                       Tool.iDatLength .GetValue(x) == Tool.iDatLength .GetValue(y);
            }
            /// <summary>
            /// Hash code function
            /// </summary>
            /// <param name="obj">Inputobject</param>
            /// <returns>Hash code</returns>
            public override int GetHashCode(IObjectBase obj)
            {
                return (Tool.iDatAddress.GetValue(obj) ^ Tool.iDatLength.GetValue(obj)).GetHashCode();
            }      
        }

        /// <summary>
        /// EqualityComparer interface for segmentable IObjectBase interface
        /// </summary>
        private class EqualityComparerSegmentableOverlaying : EqualityComparer<IObjectBase>
        {
            protected Tool    Tool;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Tool">Tool interface</param>
            public EqualityComparerSegmentableOverlaying(Tool Tool)
            {
                this.Tool = Tool;
            }

            /// <summary>
            /// Is for every object an equal function
            /// </summary>
            /// <param name="x">Object x</param>
            /// <param name="y">Object y</param>
            /// <returns>True if both objects are equal</returns>
            public override bool Equals(IObjectBase x, IObjectBase y)
            {
                UInt64 x_Address  = Tool.iDatAddress.GetValue(x);
                UInt64 y_Address  = Tool.iDatAddress.GetValue(y);
                UInt64 x_AddressE = Tool.iDatAddressEnd.GetValue(x);
                UInt64 y_AddressE = Tool.iDatAddressEnd.GetValue(y);

                // True when one range fully contains the other, ends included: [0x100,0x1FF]
                // matches [0x120,0x130], but not [0x180,0x280], which only partly overlaps it.
                return x_Address <= y_Address && x_AddressE >= y_AddressE ||
                       y_Address <= x_Address && y_AddressE >= x_AddressE;
            }
            /// <summary>
            /// Hash code function
            /// </summary>
            /// <param name="obj">Inputobject</param>
            /// <returns>Hash code</returns>
            public override int GetHashCode(IObjectBase obj)
            {
                // Equal ranges may differ in every field, so only a constant hash agrees with Equals.
                return 0;
            }      
        }

        /// <summary>
        /// EqualityComparer interface for segmentable IObjectBase interface
        /// </summary>
        private class EqualityComparerSegmentableTouching : EqualityComparer<IObjectBase>
        {
            protected Tool    Tool;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Tool">Tool interface</param>
            public EqualityComparerSegmentableTouching(Tool Tool)
            {
                this.Tool = Tool;
            }

            /// <summary>
            /// Is for every object an equal function
            /// </summary>
            /// <param name="x">Object x</param>
            /// <param name="y">Object y</param>
            /// <returns>True if both objects are equal</returns>
            public override bool Equals(IObjectBase x, IObjectBase y)
            {
                UInt64 x_Address  = Tool.iDatAddress.GetValue(x);
                UInt64 y_Address  = Tool.iDatAddress.GetValue(y);
                UInt64 x_AddressE = Tool.iDatAddressEnd.GetValue(x);
                UInt64 y_AddressE = Tool.iDatAddressEnd.GetValue(y);

                // True when one range starts inside the other, ends included: [0x100,0x1FF]
                // matches [0x1FF,0x300], which starts on its last address, but not [0x200,0x300].
                return x_Address <= y_Address && x_AddressE >= y_Address ||
                       y_Address <= x_Address && y_AddressE >= x_Address;
            }
            /// <summary>
            /// Hash code function
            /// </summary>
            /// <param name="obj">Inputobject</param>
            /// <returns>Hash code</returns>
            public override int GetHashCode(IObjectBase obj)
            {
                // Equal ranges may differ in every field, so only a constant hash agrees with Equals.
                return 0;
            }      
        }

        /// <summary>
        /// Comparer interface for Addressable IObjectBase interface
        /// </summary>
        private class ComparerAddressable : Comparer<IObjectBase>
        {
            private Tool Tool;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Tool">Tool interface</param>
            public ComparerAddressable(Tool Tool)
            {
                this.Tool = Tool;
            }

            /// <summary>
            /// Is for every object an equal function
            /// </summary>
            /// <param name="x">Object x</param>
            /// <param name="y">Object y</param>
            /// <returns>IComparable return value [-1,1]</returns>
            public override int Compare(IObjectBase x, IObjectBase y)
            {
                // Orders by start address only; the end address and length are ignored.
                UInt64 x_Address = Tool.iDatAddress.GetValue(x);
                UInt64 y_Address = Tool.iDatAddress.GetValue(y);

                if (x_Address < y_Address)
                {
                    return -1;
                }
                if (x_Address > y_Address)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Comparer interface for Segmentable IObjectBase interface
        /// </summary>
        private class ComparerSegmentableTouching : Comparer<IObjectBase>
        {
            private Tool    Tool;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Tool">Tool interface</param>
            public ComparerSegmentableTouching(Tool Tool)
            {            
                this.Tool = Tool;
            }

            /// <summary>
            /// Is for every object an equal function
            /// </summary>
            /// <param name="x">Object x</param>
            /// <param name="y">Object y</param>
            /// <returns>IComparable return value [-1,1]</returns>
            public override int Compare(IObjectBase x, IObjectBase y)
            {
                UInt64 x_Address  = Tool.iDatAddress.GetValue(x);
                UInt64 y_Address  = Tool.iDatAddress.GetValue(y);
                UInt64 x_AddressE = Tool.iDatAddressEnd.GetValue(x);
                UInt64 y_AddressE = Tool.iDatAddressEnd.GetValue(y);

                // Returns -1 or 1 only when the ranges are fully apart, ends included. Any shared
                // or touching address counts as 0, so [0x100,0x1FF] and [0x1FF,0x300] compare as
                // equal.
                if (x_AddressE < y_Address)
                {
                    return -1;
                }
                if (y_AddressE < x_Address)
                {
                    return 1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Comparer interface for Segmentable IObjectBase interface
        /// </summary>
        private class ComparerSegmentableOverlaying : Comparer<IObjectBase>
        {
            private Tool    Tool;
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Tool">Tool interface</param>
            public ComparerSegmentableOverlaying(Tool Tool)
            {            
                this.Tool = Tool;
            }

            /// <summary>
            /// Is for every object an equal function
            /// </summary>
            /// <param name="x">Object x</param>
            /// <param name="y">Object y</param>
            /// <returns>IComparable return value [-1,1]</returns>
            public override int Compare(IObjectBase x, IObjectBase y)
            {
                UInt64 x_Address  = Tool.iDatAddress.GetValue(x);
                UInt64 y_Address  = Tool.iDatAddress.GetValue(y);
                UInt64 x_AddressE = Tool.iDatAddressEnd.GetValue(x);
                UInt64 y_AddressE = Tool.iDatAddressEnd.GetValue(y);

                // Same start and length count as equal before any containment test is made.
                if (Tool.iEqualityComparerSegmentable.Equals(x, y))
                {
                    return 0;
                }

                // The range that fully contains the other, ends included, is ordered after it, so
                // [0x100,0x1FF] against [0x120,0x130] or [0x100,0x17F] gives 1.
                if (x_Address <= y_Address && x_AddressE >= y_AddressE)
                {
                    return 1;
                }
                if (y_Address <= x_Address && y_AddressE >= x_AddressE)
                {
                    return -1;
                }              
                // Any other pair, including partial overlaps and disjoint ranges, throws instead
                // of returning an order, so sorting with this comparer fails unless every pair
                // nests.
                throw new NotTouchingException();
            }
        }
    }
}
