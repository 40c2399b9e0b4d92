/*
 * Keeps the observable list of product entries and the currently selected one. SetProducts turns
 * an array of names into entries whose ProductId is the array position and whose icon comes from
 * ProductDefinitions. AddProduct and RemoveProduct edit the list one entry at a time. SetProducts
 * appends rather than replaces, so calling it twice duplicates the list, with ids starting again
 * at 0.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using Xamarin.Forms;

namespace MelleNix
{
    public class ProductListViewModel : BaseViewModel
    {
        public ObservableCollection<ProductSelectionModel> Products { get; set; }
        ProductSelectionModel _selectedProduct;

        public ProductSelectionModel SelectedProduct
        {
            get { return _selectedProduct; }
            set
            {
                _selectedProduct = value;
                OnPropertyChanged(nameof(SelectedProduct));
            }
        }

        public ProductListViewModel()
        {
            Products = new ObservableCollection<ProductSelectionModel>();
        }

        public void SetProducts(string[] productList)
        {
            Console.WriteLine("Generate user list, maximum:" + productList.Length.ToString());

            for(int i = 0; i < productList.Length; i++)
            {
                Products.Add(new ProductSelectionModel
                {
                    ProductId = i,
                    ProductString = productList[i],
                    ProductIcon = ProductDefinitions.GetIconFromProductString(productList[i]),
                    BackgroundColor = Color.Black
                });
            }
        }

        /// <summary>
        /// Unlike SetProducts, this leaves ProductIcon and BackgroundColor unset and takes the id
        /// from the caller.
        /// </summary>
        public void AddProduct(string productString, int productId)
        {
            Products.Add(new ProductSelectionModel
            {
                ProductId = productId,
                ProductString = productString
            });
        }
        /// <summary>
        /// Matches by reference, since ProductSelectionModel doesn't override Equals; an item not
        /// in the list is ignored.
        /// </summary>
        public void RemoveProduct(ProductSelectionModel item)
        {
            Products.Remove(item);
        }
    }
}
