/*
 * Turns view models into pages. Register fills typeDictionary, mapping each view-model type to a
 * page type. CreatePage looks up that page type and reuses a cached instance for nine listed page
 * types; it creates a fresh one for all other types. It then binds the view model and, on first
 * use, sets the shared BaseViewModel.Navigation. UpdatePage only rebinds and refreshes a page
 * already in the cache.
 */
namespace TorteZa
{
	using System;
	using System.Collections.Generic;

	using TorteZa.ViewModels;

	using Xamarin.Forms;

	internal static class ViewFactory
	{
		private static readonly Dictionary<string, Page> cache = new Dictionary<string, Page>();
		private static readonly Dictionary<MasterDetailPage, ViewModelNavigation> cachenav = new Dictionary<MasterDetailPage, ViewModelNavigation>();
		private static readonly Dictionary<Type, Type> typeDictionary = new Dictionary<Type, Type>();

		public static void UpdatePage(BaseViewModel viewModel)
		{
			Type view = null;
			if (typeDictionary.ContainsKey(viewModel.GetType()))
			{
				view = typeDictionary[viewModel.GetType()];

				string key = view.Name;
				if (view == typeof(Views.UserListPages.SearchResultScreenPage2))//ListPage
				{
					// Example: a view model titled "A" uses key "SearchResultScreenPage2_A". Two
					// view models with the same Title share, and overwrite, one page.
					key = view.Name + "_" + viewModel.Title;
				}

				if (cache.ContainsKey(key))
				{
					var cachedPage = cache[key];
					cachedPage.BindingContext = viewModel;
					((BaseViewModel)cachedPage.BindingContext).UpdatePage();
				}

			}
		}


		public static Page CreatePage(MasterDetailPage rootMasterDetailPage, BaseViewModel viewModel)
		{
			Type view = null;
			if (typeDictionary.ContainsKey(viewModel.GetType()))
			{
				view = typeDictionary[viewModel.GetType()];
			}
			else
			{
				// A view model with no Register call reaches here and gets an exception.
				throw new InvalidOperationException("Unknown View for ViewModel object");
			}

			Page page = null;

			if (view == typeof(Views.UserListPages.OnlineTelerikScreenPage2) 
				|| view == typeof(Views.ChatPages.ChatsTelerikScreenPage2) 
				|| view == typeof(Views.UserPages.PersonScreenPage2) 
				|| view == typeof(Views.CommonPages.SearchScreenPage2) 
				|| view == typeof(Views.UserListPages.SearchResultScreenPage2) 
				|| view == typeof(Views.PaymentPages.PaymentsPage) 
				|| view == typeof(Views.CommonPages.WantHereScreenPage2) 
			  || view == typeof(Views.CommonPages.NotificationsScreenPage2) || view == typeof(Views.UserPages.RecomendationScreenPage2))
			{
				string key = view.Name;
				if (view == typeof(Views.UserListPages.SearchResultScreenPage2))//ListPage
				{
					key = view.Name + "_" + viewModel.Title;
				}

				//Cached
				if (cache.ContainsKey(key))
				{
					page = cache[key];
					((BaseViewModel)page.BindingContext).UpdatePage();
				}
				else
				{
					page = (Page)Activator.CreateInstance(view);
					cache[key] = page;
				}
			}
			else
			{
				page = (Page)Activator.CreateInstance(view);
			}

			if (rootMasterDetailPage == null)
			{
				// With no root given, the new page becomes the root, so it must be a
				// MasterDetailPage or the cast throws.
				rootMasterDetailPage = (MasterDetailPage)page;
			}

			// Navigation is set only once, from the first root seen; later roots never replace it.
			if (BaseViewModel.Navigation == null)
			{
				ViewModelNavigation vmn;
				if (!cachenav.ContainsKey(rootMasterDetailPage))
				{
					vmn = (cachenav[rootMasterDetailPage]
						= new ViewModelNavigation(rootMasterDetailPage));
				}
				else
				{
					vmn = cachenav[rootMasterDetailPage];
				}
				BaseViewModel.Navigation = vmn;
			}

			// Skipping identical assignments avoids rebinding a cached page to the view model it
			// already holds.
			if (page.BindingContext != viewModel)
			{
				page.BindingContext = viewModel;
			}

			return page;
		}

		public static void Register<TView, TViewModel>()
			where TView : Page
			where TViewModel : BaseViewModel
		{
			typeDictionary[typeof(TViewModel)] = typeof(TView);
		}
	}
}
