/*
 * Fills a 27-cell list of stored matrices. The first cell shows the answer matrix at index 26, and
 * each later cell shows the slot at position minus one, named from VARS_NAMES. Cells read and
 * write App.Store.Data.matrixs directly, so the adapter supplies no item objects or ids. Tapping a
 * defined slot opens Matrix_set_up with the slot index under "key" and finishes the current
 * activity. Tapping an empty slot asks for its size first, and the delete icon resets a slot to an
 * empty matrix.
 */
using System;
using System.Text;
using Android.Widget;
using Android.Views;
using Android.Hardware;
using Android.Graphics;
using Android.Content;
using Android.Util;
using Android.App;
using Android.OS;
using System.IO;
using Android.Support.V7.App;

namespace ElriRix
{
	public class MatrixAdapter : BaseAdapter
	{
		Context ctx;
		public MatrixAdapter(Context cont)
		{
			ctx = cont;
		}
		/// <summary>
		/// One answer row plus 26 named slots; a position p above 0 maps to index p - 1, so
		/// position 3 reads matrixs[2].
		/// </summary>
		public override int Count
		{
			get
			{
				return 27;
			}
		}
		/// <summary>
		/// GetItem and GetItemId return placeholders because GetView reads the store itself.
		/// </summary>
		public override Java.Lang.Object GetItem(int position)
		{
			return null;
		}
		public override long GetItemId(int position)
		{
			return 0;
		}
		/// <summary>
		/// Each call adds click handlers for its own position, so a recycled cell is not reused: its
		/// handlers and delete icon would still belong to the row it showed before.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = null;
				if (view == null)
				{	
					view = LayoutInflater.From(ctx).Inflate(Resource.Layout.mat_list_cell, null);
				}

			TextView MatrixName = (TextView)view.FindViewById(Resource.Id.MatrixName);
			TextView MatDim = (TextView)view.FindViewById(Resource.Id.MatDim);
			ImageView DeleteIcon = (ImageView)view.FindViewById(Resource.Id.DeleteIcon);

			// Deleting replaces the slot with an empty Mtrx and collapses the icon to zero width
			// and height so it takes no space in the row, then shows the empty text; only this
			// cell's own views are updated.
			DeleteIcon.Click += (a, b) => {
				App.Store.Data.matrixs[position - 1] = new Mtrx();
				DeleteIcon.Visibility = ViewStates.Invisible;
                DeleteIcon.LayoutParameters.Width = 0;
                DeleteIcon.LayoutParameters.Height = 0;
				MatDim.Text = App.loader.GetString(Resource.String.Empty);
			};

			// The font size is read from the stored settings each time a cell is bound.
			MatrixName.TextSize = (float)App.Store.Settings.GetSettingsFontSize();

			if (position != 0)
			{
            	MatrixName.Click += (a, b) => {
                	// A slot counts as defined only when both rows and columns are positive;
                	// otherwise the size dialog is shown instead.
                	if (App.Store.Data.matrixs[position - 1].rows > 0 && App.Store.Data.matrixs[position - 1].columns > 0)
                	{
                    	Intent intent = new Intent(ctx, typeof(Matrix_set_up));
                    	Bundle bundle = new Bundle();
                    	bundle.PutInt("key", position - 1);
                    	intent.PutExtras(bundle);
                    	ctx.StartActivity(intent);
						((Activity)ctx).Finish();
                	}
                	else
                	{
                    	{
                        	AlertDialog.Builder builder = new AlertDialog.Builder(ctx);
                        	View dialogview = ((Activity)ctx).LayoutInflater.Inflate(Resource.Layout.MatrixDialog, null);
                        	TextView NumbersTextView = (TextView)dialogview.FindViewById(Resource.Id.NumbersTextView);
                        	TextView CaptionTextView = (TextView)dialogview.FindViewById(Resource.Id.CaptionTextView);
                        	TextView RowsTextView = (TextView)dialogview.FindViewById(Resource.Id.RowsTextView);
                        	CaptionTextView.Text = App.loader.GetString(Resource.String.MatErrorCaption);
                        	NumbersTextView.Text = App.loader.GetString(Resource.String.MatErrorNumbers);
                        	RowsTextView.Text = App.loader.GetString(Resource.String.RowsText);
                        	builder.SetTitle(Resource.String.Error);
                        	builder.SetView(dialogview);
                        	AlertDialog dialog = builder.Create();
                        	dialog.Show();
                        	EditText MatrixSetUpRows = (EditText)dialogview.FindViewById(Resource.Id.RowsEditText);
							MatrixSetUpRows.RequestFocus();
							// Keeps the soft keyboard open for the rows field that just took
							// focus.
							dialog.Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
                        	EditText MatrixSetUpColumns = (EditText)dialogview.FindViewById(Resource.Id.ColumnsEditText);
                        	Button YesButton = (Button)dialogview.FindViewById(Resource.Id.YesButtonDialog);
                        	YesButton.Text = App.loader.GetString(Resource.String.Ok);
                        	YesButton.Click += delegate
												{
                                                    int rows = 0;
                                                    int columns = 0;
                                                    bool rowsParsed = Int32.TryParse(MatrixSetUpRows.Text, out rows);
                                                    bool columnsParsed = Int32.TryParse(MatrixSetUpColumns.Text, out columns);
                                                    // Both fields must parse and lie between 1 and 30;
                                                    // for example, 3 and 31 fails on columns and only
                                                    // shows a toast, leaving the dialog open.
                                                    if (rowsParsed && columnsParsed && rows > 0 && columns > 0 && rows < 31 && columns < 31)
                                                    {
                                                        // The sized matrix is stored first, then its index
                                                        // is passed under "key" and this activity is
                                                        // finished.
                                                        App.Store.Data.matrixs[position - 1] = new Mtrx(rows, columns);
                                                        Intent intent = new Intent(ctx, typeof(Matrix_set_up));
                                                        Bundle bundle = new Bundle();
                                                        bundle.PutInt("key", position - 1);
                                                        intent.PutExtras(bundle);
                                                        ctx.StartActivity(intent);
														((Activity)ctx).Finish();
                                                        dialog.Dismiss();
                                                    }
                                                    else
                                                    {
														Toast.MakeText(ctx, App.loader.GetString(Resource.String.MatErrorCaption), ToastLength.Short).Show();
                                                    }
                                                };
							Button NoButton = (Button)dialogview.FindViewById(Resource.Id.NoButtonDialog);
							NoButton.Text = App.loader.GetString(Resource.String.CancelText);
							NoButton.Click += delegate
                        	{
								dialog.Dismiss();
                        	};
                    	}
                	}
				};
			}
			else
			{
            	MatrixName.Click += (a, b) => {
                	// The answer cell opens the last entry of the list rather than a fixed index;
                	// an undefined answer only shows a toast because no size dialog is offered
                	// here.
                	if (App.Store.Data.matrixs[App.Store.Data.matrixs.Count - 1].rows > 0 && App.Store.Data.matrixs[App.Store.Data.matrixs.Count - 1].columns > 0)
                	{
                    	Intent intent = new Intent(ctx, typeof(Matrix_set_up));
                    	Bundle bundle = new Bundle();
                    	bundle.PutInt("key", App.Store.Data.matrixs.Count - 1);
                    	intent.PutExtras(bundle);
                    	ctx.StartActivity(intent);
						((Activity)ctx).Finish();
                	}
                	else
						Toast.MakeText(ctx, App.loader.GetString(Resource.String.ansNotCreated), ToastLength.Short).Show();
				};
			}
			MatrixName.SetTextColor(Color.Black);
			MatDim.TextSize = (float)App.Store.Settings.GetSettingsFontSize();
			MatDim.SetTextColor(Color.Black);

			if (position == 0)
			{
				MatrixName.Text = "Mat(ans)";
				// The label reads the answer from index 26, the entry after the 26 named slots.
				if (App.Store.Data.matrixs[26].rows > 0 && App.Store.Data.matrixs[26].columns > 0)
				{
					MatDim.Text = string.Format("{0}"+App.SYMBOL_MULTIPLY+"{1}", App.Store.Data.matrixs[26].rows, App.Store.Data.matrixs[26].columns);
				}
				else
				{
					MatDim.Text = App.loader.GetString(Resource.String.Empty);
				}
			}
			else
			{
				// Position 1 shows VARS_NAMES[0], matching storage index 0.
				MatrixName.Text = string.Format("Mat({0})", App.VARS_NAMES[position - 1]);
				if (App.Store.Data.matrixs[position - 1].rows > 0 && App.Store.Data.matrixs[position - 1].columns > 0)
				{
					MatDim.Text = string.Format("{0}"+App.SYMBOL_MULTIPLY+"{1}", App.Store.Data.matrixs[position - 1].rows, App.Store.Data.matrixs[position - 1].columns);
					// Only named, defined slots get a visible 30 dp delete icon; the answer cell
					// and empty slots are never made visible here.
					DeleteIcon.Visibility = ViewStates.Visible;
                    DeleteIcon.LayoutParameters.Width = (int)pxFromDp(30);
                    DeleteIcon.LayoutParameters.Height = (int)pxFromDp(30);
				}
				else
				{
					MatDim.Text = App.loader.GetString(Resource.String.Empty);
				}
			}

			return view;
		}
		/// <summary>
		/// Converts density-independent pixels to pixels using the screen density, so 30 dp at
		/// density 2.0 gives 60 px.
		/// </summary>
		private float pxFromDp(float dp)
		{
			return dp * ctx.Resources.DisplayMetrics.Density;
		}
	}
}
