using System;

namespace ons
{
    /*
     * 消费消息的返回结果
     */
    public enum Action
    {
        /*
         * 消息消费成功
         */
        CommitMessage,
        /**
     * 消息需要稍后继续消费
     */
        ReconsumeLater
    }

    /**
     * 拉取消息状态
     */

    public enum ONSPullStatus
    {
        /**
     * Founds message(s) whose tag matches.发现匹配该TAG的消息
     */
        ONS_FOUND,
        /**
     * No new message to consume.没有新的消息
     */
        ONS_NO_NEW_MSG,
        /**
     * From server rather than client, it indicates that there is no message matching
     * <code>SubscriptionData</code>.
     *
     * <p>
     * Fail to notice this enum may cause repeating pull.
     *
     * 客户端通过<code>SubscriptionData</code>没有拉取到消息
     */
        ONS_NO_MATCHED_MSG,
        /**
     * From server rather than client, it indicates that try to pull message with illegal parameters in
     * <code>SubscriptionData</code>.
     *
     * Fail to notice this enum may cause repeating pull.
     *
     * 客户端通过<code>SubscriptionData</code>没有拉取到消息
     */
        ONS_OFFSET_ILLEGAL,
        /// <summary>
        /// Enum members take implicit values from zero in declaration order, so this one is 4,
        /// after found (0), no new message (1), no matched message (2) and illegal offset (3).
        /// Inserting, removing or reordering members above it changes these numbers for any code
        /// that converts the status to or from an integer.
        /// </summary>
        ONS_BROKER_TIMEOUT
    }


    /**
     * <p>
     * <code>OrderAction</code> is part of the return value of listening function in OrderConsumer.
     * It tells the consumer how to deal with current message:
     * <ol>
     * <li><code>Success</code> Application successfully consume message.</li>
     * <li><code>Suspend</code> Means consumer's state for current queue is locked, and he worried
     * that consume failure may not help but make things worse.<br>
     * For this situation, user should suspend the queue in a while to ease the high frequency.</li>
     * 
     */
    public enum OrderAction{
        /**
    * Application successfully consume message.<br>
    */
        Success,
        /**
     * Means consumer's state for current queue is locked, and he worried
     * that consume failure may not help but make things worse.<br>
     * For this situation, user should suspend the queue in a while to ease the high frequency.</li>
     */
        Suspend

    }

    /*
     * 事务状态
     */
    public enum TransactionStatus
    {
        /**
     * Notify MQ commit the transaction.通知MQ提交事务
     */
        CommitTransaction,
        /**
     * Notify MQ rollback the transaction.通知MQ回滚事务
     */
        RollbackTransaction,
        /**
     * This transaction is in-progress, need checkLocalTransaction further.反馈本地事务正在处理
     */
        Unknow

    }
    /**
     * 定义发布或者消费消息所指定的网络通道
     */
    public enum ONSChannel
    {
        /**
     * 使用公有云进行消息收发
     */
        CLOUD,
        /**
     * 使用阿里云进行消息收发
     */
        ALIYUN,
        /**
     * 支持同时向公有云和阿里云发送消息
     */
        ALL
    }
}
