/*
 * Checks addresses against the address database in the background and builds address text. A
 * callback result is turned into a waitable task. The first check must run before IsLoaded is
 * asserted.
 */
using System.Threading.Tasks;
using CladrBrowser;
using CladrBrowser.DbModel;
using Xunit;

namespace Tests
{
    public class CladrTests
    {
        /// <summary>
        /// Gives a full address that differs only by street, so each check turns on the street name
        /// alone.
        /// </summary>
        private static АдресКладр Одинцово(string улица)
        {
            return new АдресКладр
            {
                Страна = "Российская Федерация", Индекс = "143003", Регион = "Московская область", Район = "Одинцовский район",
                Город = "г. Одинцово", Улица = улица, Дом = "19", Квартира = "43"
            };
        }

        /// <summary>
        /// Проверка в фоне; без диспетчера ответ приходит в потоке проверки (диспетчер WPF под Mono не работает).
        /// </summary>
        private static bool Invalid(ИнтерфейсАдреса адрес)
        {
            // The callback completes this source, so the test can wait on a task instead of a
            // dispatcher.
            var ответ = new TaskCompletionSource<ИнтерфейсАдреса>();
            DbEngine.CheckAddress(адрес, а => ответ.SetResult(а), true, null);
            // Wait returns false after 10 seconds, so a callback that never comes fails the test
            // instead of hanging it.
            Assert.True(ответ.Task.Wait(10000));
            // The result comes back on the same object that was passed in, with Invalid set on it.
            Assert.Same(адрес, ответ.Task.Result);
            return ответ.Task.Result.Invalid;
        }

        [Fact]
        public void AddressIsCheckedAgainstKladr()
        {
            Assert.False(Invalid(Одинцово("ул. Маршала Жукова")));
            // The first check is expected to have loaded the database.
            Assert.True(DbEngine.Singletone.IsLoaded);
            Assert.True(Invalid(Одинцово("ул. Несуществующая")));
            Assert.True(Invalid(Одинцово("ул. Баумана")));
            Assert.False(Invalid(new АдресКладр { Город = "г. Москва", Улица = "ул. Тверская", Дом = "4" }));
            // An address outside Russia is expected to pass without a street match.
            Assert.False(Invalid(new АдресКладр { Страна = "Республика Беларусь", Город = "г. Минск", Улица = "пр-т Независимости" }));
        }

        [Fact]
        public void AddressTextFollowsRussianOrder()
        {
            var адрес = Одинцово("ул. Маршала Жукова");
            адрес.Корпус = "2";
            адрес.Строение = "вл.14";
            Assert.Equal("143003, Российская Федерация, Московская область, Одинцовский район, г. Одинцово, ул. Маршала Жукова, д. 19, корп. 2, вл.14, кв. 43",
                АдресКладр.ТекстАдреса(адрес));
        }

        [Fact]
        public void EmptyAddressIsEmptyAndValid()
        {
            // A street of only a space counts as empty, and the check must clear the Invalid flag
            // set here.
            var адрес = new АдресКладр { Улица = " ", Invalid = true };
            Assert.True(адрес.IsEmpty);
            Assert.Equal("", АдресКладр.ТекстАдреса(адрес));
            Assert.False(Invalid(адрес));
        }
    }
}
