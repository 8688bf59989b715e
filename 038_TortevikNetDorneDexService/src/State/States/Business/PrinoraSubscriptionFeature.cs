using System.Xml.Serialization;
using PrinoraSubscriptionFeatureState = Net.Tortevik.DorneDex.Web.Client.PRINORAAccount.PrinoraSubscriptionFeatureState;

namespace Tortevik.Net.DorneDex.Service.State.States.Business
{
    /// <summary>
    /// Фичи PRINORA зависимы от подписки пользователя
    /// </summary>
    public class PrinoraSubscriptionFeature
    {
        /// <summary>
        /// Настройка работы PRINORA при определенном состоянии подписки пользователя
        /// Тут указано какие фичи скрыты/выключены и отсутствует функционал при котором PRINORA работает в паре с DorneDex
        /// </summary>
        [XmlAttribute("SubscriptionFeatureBehavior")]
        public PrinoraSubscriptionFeatureBehavior SubscriptionFeatureBehavior { get; set; }

        /// <summary>
        /// Сообщение в лог prinora 
        /// </summary>
        [XmlAttribute("PrinoraLogMessage")]
        public string PrinoraLogMessage { get; set; }
        /// <summary>
        /// Текст показывающийся в окне Message Box 
        /// </summary>
        [XmlAttribute("UiWarningMessage")]
        public string UiWarningMessage { get; set; }

        /// <summary>
        /// Текст в заметке перед гиперссылкой "Pro Version" в окне разширенных настроек 
        /// </summary>
        [XmlAttribute("UpgradeMessageText")]
        public string UpgradeMessageText { get; set; }

        /// <summary>
        /// Current state of this feature for the user's subscription, read alongside
        /// SubscriptionFeatureBehavior.
        /// </summary>
        [XmlAttribute("PrinoraSubscriptionFeatureState")]
        public PrinoraSubscriptionFeatureState PrinoraSubscriptionFeatureState { get; set; }

        /// <summary>
        /// Link used for the upgrade offer. It is stored as a plain string and is not validated
        /// here.
        /// </summary>
        [XmlAttribute("UpgradeUri")]
        public string UpgradeUri { get; set; }

        /// <summary>
        /// Включение подписочной фичи. Если null то операция включения не используется
        /// </summary>
        [XmlAttribute("IsActivyByDefault")]
        public bool? IsActivyByDefault { get; set; }
    }
}
