/*
 * Models a matrix-scan setup: an enable flag, a base address and a triangular table of bool links.
 * The constructor allocates the table so that row i has i+1 cells; with MaxLinkedDetectors at 15
 * that gives 14 rows and 1+2+…+14 = 105 cells. Clone and Equals walk the table cell by cell, so
 * both depend on it keeping the constructor's shape. The three state properties carry XmlIgnore,
 * so XmlSerializer output leaves them out.
 */
using RemoteModel.Helpers;
using System;
using System.Xml.Serialization;

namespace RemoteModel.Model
{
    [Serializable]
    public class DeviceMatrixScan : BindableBase, ICloneable, IEquatable<DeviceMatrixScan>
    {
        /// <summary>
        /// The allowed base-address range is 1 to 110, exposed again below as instance properties.
        /// The BaseAddress setter does not check it, and a byte can hold up to 255.
        /// </summary>
        public const int MaxLinkedDetectors = 15;
        public const int MaxBaseAddress = 110;
        public const int MinBaseAddress = 1;

        private bool _matrixEnable;
        private byte _baseAddress;
        private bool[][] _linkMatrix;

        [XmlIgnore]
        public bool MatrixEnable
        {
            get { return _matrixEnable; }
            set { SetProperty(ref _matrixEnable, value); }
        }

        [XmlIgnore]
        public byte BaseAddress
        {
            get { return _baseAddress; }
            set { SetProperty(ref _baseAddress, value); }
        }

        [XmlIgnore]
        public bool[][] LinkMatrix
        {
            get { return _linkMatrix; }
            set { SetProperty(ref _linkMatrix, value); }
        }

        public int MaxRangeBaseAddress
        {
            get { return MaxBaseAddress; }
        }

        public int MinRangeBaseAddress
        {
            get { return MinBaseAddress; }
        }

        public DeviceMatrixScan()
        {
            _linkMatrix = new bool[MaxLinkedDetectors - 1][];
            for (int i = 0; i < MaxLinkedDetectors - 1; i++)
            {
                _linkMatrix[i] = new bool[i + 1];
            }
        }

        public object Clone()
        {
            // The copy's own constructor supplies fresh rows of the same shape, so only cell
            // values are copied and no array is shared with this instance.
            var copy = new DeviceMatrixScan();

            copy.MatrixEnable = this.MatrixEnable;
            copy.BaseAddress = this.BaseAddress;

            // The loop bounds come from this instance's table. If LinkMatrix has been given rows
            // longer or more numerous than the constructor's, indexing the copy throws
            // IndexOutOfRangeException.
            for (int x = 0; x < this.LinkMatrix.Length; x++)
            {
                for (int y = 0; y < this.LinkMatrix[x].Length; y++)
                {
                    copy.LinkMatrix[x][y] = this.LinkMatrix[x][y];
                }
            }

            return copy;
        }

        /// <summary>
        /// The two scalar values are checked first. The first differing cell then returns false,
        /// and the result is true only when every cell matches.
        /// </summary>
        public bool Equals(DeviceMatrixScan other)
        {
            if (other != null && other.GetType() == this.GetType() &&
                other.BaseAddress == this.BaseAddress &&
                other.MatrixEnable == this.MatrixEnable)
            {
                for (int x = 0; x < this.LinkMatrix.Length; x++)
                {
                    for (int y = 0; y < this.LinkMatrix[x].Length; y++)
                    {
                        // Indexes the other table with this table's bounds, so the other object
                        // needs at least the same shape.
                        if (other.LinkMatrix[x][y] != this.LinkMatrix[x][y])
                            return false;
                    }
                }

                return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceMatrixScan);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
