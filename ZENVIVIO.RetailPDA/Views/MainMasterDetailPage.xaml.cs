/*
 * Turns menu view-model changes into modal navigation. When CurrentPage changes, a page is created
 * from that value's type name, linked to the menu view model, and pushed modally. When IsDismissed
 * becomes true, the top modal page is popped.
 */
using System;
using System.ComponentModel;
using ZENVIVIO.RetailPDA.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZENVIVIO.RetailPDA.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainMasterDetailPage : MasterDetailPage
	{
		MenuPageViewModel vm;

		public MainMasterDetailPage()
		{
			InitializeComponent();

			vm = new MenuPageViewModel();
			this.Master.BindingContext = vm;
			this.BindingContext = vm;
		}

		/// <summary>
		/// Setting BindingContext in the constructor lands here, which subscribes
		/// Vm_PropertyChanged to the view model.
		/// </summary>
		protected override void OnBindingContextChanged()
		{
			(BindingContext as MenuPageViewModel).PropertyChanged += Vm_PropertyChanged;
			base.OnBindingContextChanged();
		}

		private async void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var vm = this.BindingContext as MenuPageViewModel;
			if (e.PropertyName == nameof(MenuPageViewModel.CurrentPage))
			{
				switch (e.PropertyName)
				{
					default:

						try
						{
							// CurrentPage's string form must be a type name that Type.GetType
							// resolves and that has a parameterless constructor; any exception is
							// caught and ignored.
							var newpage = (Page)Activator.CreateInstance(Type.GetType(vm.CurrentPage.ToString()));

							var dto = (newpage.BindingContext as ViewModel);
							if (dto != null)
							{
								dto.MdMenu = vm;
							}

							await Navigation.PushModalAsync(newpage);


						}
						catch (Exception)
						{

						}
						break;

				}
				return;

			}

			if (e.PropertyName == nameof(MenuPageViewModel.IsDismissed))
			{
				if (vm.IsDismissed)
				{
					await Navigation.PopModalAsync();
				}
			}
		}
	}
}
