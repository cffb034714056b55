/*
 * An abstract base for view models in which BindableObject supplies change notification.
 * SetProperty writes a backing field and raises PropertyChanged only when the value differs. The
 * expression overload pulls the member name out of a lambda and delegates to the string overload.
 * The remaining virtual members are empty hooks or plain auto-properties for subclasses to
 * override.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using BelneNor.Models;
using Microsoft.Maui.Controls;
using CymeNia.Common;

namespace BelneNor.ViewModels
{
    public abstract class ViewModel : BindableObject
    {
        #region Properties

        private bool _isBusy = false;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<T>> propertyExpression)
        {
            string propertyName = GetPropertyName<T>(propertyExpression);

            return this.SetProperty<T>(ref storage, value, propertyName);
        }

        /// <summary>
        /// Returns true only when the value changed. For example, setting 5 over a stored 5 returns
        /// false and raises nothing. CallerMemberName fills in the calling property's name when
        /// none is passed.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;

            this.OnPropertyChanged(propertyName);
            return true;
        }

        private string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
        {
            if (propertyExpression == null) throw new ArgumentNullException("propertyExpression");
            // Only a lambda whose body is a member access, such as () => IsBusy, is accepted; the
            // last member's name is returned.
            if (propertyExpression.Body.NodeType != ExpressionType.MemberAccess)
                throw new ArgumentException("Should be a member access lambda expression", "propertyExpression");
            return ((MemberExpression)propertyExpression.Body).Member.Name;
        }

        #endregion Properties




        #region Conditional bindable properties

        public virtual ObservableCollectionEx<BaseSettingItemModel> ItemsSource { get; set; }

        public virtual void RefreshItemsSource()
        {
        }

        #endregion

        public virtual string CurrentTitle { get; set; }
        /// <summary>
        /// Subclasses override this to release resources, as VoiceViewModel does when it detaches
        /// its service event handlers.
        /// </summary>
        public virtual void CleanUp()
        {
        }
    }
}
