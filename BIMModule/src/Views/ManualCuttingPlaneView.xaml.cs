/*
 * Reads a normal vector and a point from six text fields, builds a cutting plane from them and
 * passes it to the static OnCuttingPlaneAdded callback. fieldsValid runs before any parsing, so
 * the double.Parse calls in btnOk_Click only see text that double.TryParse has already accepted.
 * Invalid input shows a message box and leaves the window open; a valid plane closes it.
 */
using System;
using System.Windows;
using BIMModule.Types;
using Geometry;

namespace BIMModule.Views
{
    /// <summary>
    /// Interaction logic for ManualCuttingPlaneVIew.xaml
    /// </summary>
    public partial class ManualCuttingPlaneVIew : Window
    {
        CuttingPlanesWindow _parent;
        public ManualCuttingPlaneVIew(CuttingPlanesWindow parent)
        {
            InitializeComponent();
            _parent = parent;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (fieldsValid())
            {
                Vector3 planeNormal = new Vector3(double.Parse(txtPlaneX.Text), double.Parse(txtPlaneY.Text), double.Parse(txtPlaneZ.Text));
                Point3 point = new Point3(double.Parse(txtPointX.Text), double.Parse(txtPointY.Text), double.Parse(txtPointZ.Text));

                CuttingPlane cp = CuttingPlane.FromPointAndNormal(point, planeNormal);
                // Every plane made here gets the same name.
                cp.Name = "Manual Cutting Plane";

                AddCuttingPlane(cp);

                Close();
            }
            else
            {
                // Any blank or non-numeric field ends here, and the window stays open.
                MessageBox.Show("Please enter a number in each field.");
            }
        }


        /// <summary>
        /// Static and shared by all instances; when no callback is set, AddCuttingPlane does
        /// nothing.
        /// </summary>
        public static Action<CuttingPlane> OnCuttingPlaneAdded { get; internal set; }
        public static void AddCuttingPlane(CuttingPlane cuttingPlane)
        {
            OnCuttingPlaneAdded?.Invoke(cuttingPlane);
        }


        /// <summary>
        /// True only when all six fields are non-blank after trimming and each parses as a double,
        /// e.g. " " fails the first test and "abc" the second.
        /// </summary>
        private bool fieldsValid()
        {
            bool notEmptyFields = false;
            bool correctValues = false;

            if (txtPlaneX.Text.Trim().Length != 0 &&
                txtPlaneY.Text.Trim().Length != 0 &&
                txtPlaneZ.Text.Trim().Length != 0 &&
                 txtPointX.Text.Trim().Length != 0 &&
                  txtPointY.Text.Trim().Length != 0 &&
                   txtPointZ.Text.Trim().Length != 0)
            {
                notEmptyFields = true;
                if (isNumber(txtPlaneX.Text) &&
                    isNumber(txtPlaneY.Text) &&
                    isNumber(txtPlaneZ.Text) &&
                    isNumber(txtPointX.Text) &&
                    isNumber(txtPointY.Text) &&
                    isNumber(txtPointZ.Text))
                {
                    correctValues = true;
                }
            }

            return notEmptyFields && correctValues;
        }

        /// <summary>
        /// Same as double.TryParse with the parsed value thrown away.
        /// </summary>
        private bool isNumber(string str)
        {
            double dummy;
            if (double.TryParse(str, out dummy))
            {
                return true;
            }

            return false;
        }
    }
}
