/*
 * Stores a store product's id, purchase type and USD price in private Unity-serialized fields,
 * editable in the Inspector, and exposes them only through read-only properties.
 */
namespace FenvaZo
{
    using UnityEngine;
    using UnityEngine.Purchasing;

    // A serializable version of a Unity Purchasing product
    [System.Serializable]
    class ProductDescriptor
    {
        [Tooltip("The product identifier, as entered in stores. Usually of the form com.companyname.iap.productname")]
        [SerializeField]
        string _productId;
        [SerializeField]
        ProductType _type;
        [Tooltip("The real price the user is paying in USD (eg: 2.99 if the user pays 2.99$ for the product)")]
        [SerializeField]
        float _priceInUSD;

        public string ProductId { get { return _productId; } }
        public ProductType Type { get { return _type; } }
        public float PriceInUSD { get { return _priceInUSD; } }
    }
}
